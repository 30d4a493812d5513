/*
 * Backs the shout-out purchase screen. The user picks one of three radius tiers, a message and/or
 * a gallery photo, and a location. Choosing a radius changes the price text on the purchase
 * button. The purchase command validates the input, buys the in-app product selected by the radius
 * value, and then sends the message, photo and App.LastLocation through the chat service. On
 * success it resets the form and, except on iOS, consumes the purchase. The photo lives in a
 * private field set by the add-image command and cleared by cancel or after sending.
 */
using MivoVan.Commands;
using MivoVan.Helpers;
using MivoVan.Models;
using MivoVan.Models.InAppPurchase;
using MivoVan.Services;
using MivoVan.Views;
using Plugin.Media.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class ShoutOutViewModel : BaseViewModel
    {
        private readonly DeviceMediaService _mediaService;

        public ShoutOutViewModel()
        {
            Radiuses = new ObservableCollection<MivoVanPickerModel>();

            _mediaService = new DeviceMediaService();

            // Going through the setter also runs UpdatePurchaseBtn, which sets the initial button
            // text before the explicit assignment below.
            Radius = null;

            Radiuses.Clear();

            // Labels are fixed at construction from the current unit setting. Value 1 to 3 is both
            // the tier for the button text and the key passed to MakePurchaseAsync and stored as
            // ShoutModel.Range.
            Radiuses.Add(new MivoVanPickerModel { Name = Settings.IsMetricUnits ? "8 km" : "5 miles", Value = 1 });
            Radiuses.Add(new MivoVanPickerModel { Name = Settings.IsMetricUnits ? "16 km" : "10 miles", Value = 2 });
            Radiuses.Add(new MivoVanPickerModel { Name = Settings.IsMetricUnits ? "32 km" : "20 miles", Value = 3 });

            PurchaseBtnText = _initialBtnText;

            // A location chosen on the picker screen arrives as a name and replaces Text, which
            // starts as the "Select Location" prompt.
            MessagingCenter.Subscribe<LocationPickViewModel, string>(this, "ReceiveLocation",
                async (sender, locationName) =>
                {
                    MessageReceivedLog(nameof(ShoutOutViewModel), "ReceiveLocation", "method in body");

                    Text = locationName;
                });

            Text = "Select Location";
        }

        #region Params

        private string _locationString = string.Empty;

        public ObservableCollection<MivoVanPickerModel> Radiuses { get; set; }

        /// <summary>
        /// The setter has no equality check, so assigning the same tier again still refreshes the
        /// button text and raises the change.
        /// </summary>
        public MivoVanPickerModel Radius
        {
            get => _radius;
            set
            {
                _radius = value;
                UpdatePurchaseBtn(value);
                OnPropertyChanged();
            }
        }

        public string PurchaseBtnText
        {
            get => _purchaseBtnText;
            set
            {
                if (value == _purchaseBtnText) return;
                _purchaseBtnText = value;
                OnPropertyChanged();
            }
        }

        public string NewMessageText
        {
            get => _newMessageText;
            set
            {
                if (value == _newMessageText) return;
                _newMessageText = value;
                OnPropertyChanged();
            }
        }

        private bool _isAddImageVisable = true;

        public bool IsAddImageVisable
        {
            get => _isAddImageVisable;
            set
            {
                if (value == _isAddImageVisable) return;
                _isAddImageVisable = value;
                OnPropertyChanged();
            }
        }

        public bool IsImageVisable
        {
            get => _isImageVisable;
            set
            {
                if (value == _isImageVisable) return;
                _isImageVisable = value;
                OnPropertyChanged();
            }
        }

        public int GridHeight
        {
            get => _gridHeight;
            set
            {
                if (value == _gridHeight) return;
                _gridHeight = value;
                OnPropertyChanged();
            }
        }


        public ImageSource SelectedImageSouce
        {
            get => _selectedImageSouce;
            set
            {
                if (value == _selectedImageSouce) return;
                _selectedImageSouce = value;
                OnPropertyChanged();
            }
        }

        private readonly string _initialBtnText = "Purchase";
        private readonly string _tierOneBtnText = "Purchase for £ 3.99";
        private readonly string _tierTwoBtnText = "Purchase for £ 7.99";
        private readonly string _tierThreeBtnText = "Purchase for £ 15.99";
        private string _text;

        public string Text
        {
            get => _text;
            set
            {
                if (_text == value) return;
                _text = value;
                OnPropertyChanged();
            }
        }

        private MediaFile _photo;

        public string LocationString
        {
            get => _locationString;
            set
            {
                if (value == _locationString) return;
                _locationString = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Coordinates are shown to five decimals with the N5 format, or "N/A" while
        /// App.LastLocation is null.
        /// </summary>
        public string Latitude => $"Latitude: {App.LastLocation?.Latitude.ToString("N5") ?? "N/A"}";
        public string Longitude => $"Longitude: {App.LastLocation?.Longitude.ToString("N5") ?? "N/A"}";

        #endregion

        #region Commands

        public ICommand PurchaseCommand => new Command(ExecPurchase);

        private async void ExecPurchase()
        {
            CommandInvokedLog(nameof(ShoutOutViewModel), nameof(PurchaseCommand));

            // Checks run in order (radius, then content, then location); each shows a dialog and
            // returns before any purchase is attempted.
            if (Radius == null)
            {
                await ShowMessageDialog("Purchase", "Select radius", "OK");

                return;
            }

            // Either a photo or non-empty text is enough; both together are also allowed.
            if (_photo == null && string.IsNullOrEmpty(NewMessageText))
            {
                await ShowMessageDialog(AppResources.GetString("Shoutout"), "Enter text or photo to purchase.", "OK");

                return;
            }

            if (App.LastLocation == null)
            {
                await ShowMessageDialog(AppResources.GetString("Shoutout"), "Pick a location to send from.", "OK");

                return;
            }

            await ShowBussyIndicatorAsync(async () =>
            {
                var inAppPurchaseService = DependencyService.Get<IInAppPurchaseService>();

                // Radius.Value selects the product. ConfigureAwait(true) resumes on the captured
                // context so the dialogs and bound properties that follow are updated from it.
                var purchaseResult = await inAppPurchaseService.MakePurchaseAsync(Radius.Value).ConfigureAwait(true);

                if (purchaseResult.Success)
                {
                    var model = new ShoutModel
                    {
                        Range = Radius.Value,
                        PurchaseReference = Guid.NewGuid().ToString(),
                        Message = NewMessageText,
                        CenterLocation = App.LastLocation
                    };

                    var srv = await ChatService.GetInstance();

                    var response = await srv.ShoutOut(_photo, model);

                    // When sending fails, the form is left as it was and the purchase is not
                    // consumed, because consumption happens only in the success branch.
                    if (!response.IsSuccess)
                    {
                        await ShowErrorMessageDialog("Error while sending " + AppResources.GetString("Shoutout"));
                    }
                    else
                    {
                        IsAddImageVisable = true;
                        IsImageVisable = false;
                        _photo = null;
                        // This assigns the backing field directly, so no change event is raised
                        // for SelectedImageSouce; hiding the image relies on IsImageVisable
                        // becoming false.
                        _selectedImageSouce = null;

                        NewMessageText = string.Empty;
                        // Clearing the radius through its setter also puts the button text back to
                        // "Purchase".
                        Radius = null;


                        // Any error from consuming the purchase is swallowed so that the "sent"
                        // confirmation still appears.
                        if (Device.RuntimePlatform != Device.iOS)
                            try
                            {
                                await inAppPurchaseService.ConsumePurchaseAsync(purchaseResult);
                            }
                            catch
                            {
                                //ignore
                            }

                        await ShowMessageDialog(AppResources.GetString("Shoutout"),
                            AppResources.GetString("Shoutout") + " sent!", "OK");
                    }
                }
                else
                {
                    await ShowMessageDialog(AppResources.GetString("Shoutout") + " purchase failed!",
                        purchaseResult.Error, "OK");
                }
            });
        }

        public ICommand AddImageCommand => new AsyncCommand(async _ => { await ExecAddImage(); });

        public async Task ExecAddImage()
        {
            CommandInvokedLog(nameof(ShoutOutViewModel), nameof(AddImageCommand));

            // The picker result replaces the stored photo. The visibility flags change only when a
            // photo is returned.
            _photo = await _mediaService.PickPhotoFromGallery(1920, 100);

            if (_photo != null)
            {
                SelectedImageSouce = _mediaService.GetImageSourceFromMediaFile(_photo);

                IsAddImageVisable = false;
                IsImageVisable = true;
            }
        }

        public ICommand CancleImageCommand => new Command<object>(ExecCancleImage);

        /// <summary>
        /// Clears the photo and returns to the add-image state; the message text and radius stay as
        /// they are.
        /// </summary>
        public void ExecCancleImage(object param)
        {
            CommandInvokedLog(nameof(ShoutOutViewModel), nameof(CancleImageCommand));

            _photo = null;
            SelectedImageSouce = null;
            IsAddImageVisable = true;
            IsImageVisable = false;
        }

        #endregion

        #region Methods

        public override void OnAppearing()
        {
            MethodEnteringLog(nameof(ShoutOutViewModel), nameof(OnAppearing));

            base.OnAppearing();
        }

        public override void OnDisappearing()
        {
            MethodEnteringLog(nameof(ShoutOutViewModel), nameof(OnDisappearing));

            base.OnDisappearing();
        }

        /// <summary>
        /// Maps a tier to its button text: null or any value other than 1 to 3 gives "Purchase",
        /// and for example Value 2 gives "Purchase for £ 7.99".
        /// </summary>
        private void UpdatePurchaseBtn(MivoVanPickerModel value)
        {
            if (value == null)
                PurchaseBtnText = _initialBtnText;
            else if (value.Value == 1)
                PurchaseBtnText = _tierOneBtnText;
            else if (value.Value == 2)
                PurchaseBtnText = _tierTwoBtnText;
            else if (value.Value == 3)
                PurchaseBtnText = _tierThreeBtnText;
            else
                PurchaseBtnText = _initialBtnText;
        }

        #endregion

        private MivoVanPickerModel _radius;
        private string _purchaseBtnText;
        private string _newMessageText;
        private bool _isImageVisable;
        private Xamarin.Forms.ImageSource _selectedImageSouce;
        private int _gridHeight;
    }
}
