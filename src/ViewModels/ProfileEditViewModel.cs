/*
 * Backs the profile editing screen. It loads the option list for each profile attribute and then
 * the user's profile, and lets the user pick a height and weight, manage gallery images and delete
 * the account. The edited profile is sent back through ProfileService. The constructor fills the
 * height and weight picker lists, then LoadProfile loads the attributes, the profile and the
 * height and weight selections, in that order. The image commands share _selectedImage,
 * _selectedImageIndex and execImageTapHandled, and a pending tap and the image menu coordinate
 * through those fields. Saving runs local validation first and calls the server only if every
 * check passes.
 */
using MivoVan.Commands;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using MivoVan.Models;
using Plugin.Media.Abstractions;
using System.Linq;
using MivoVan.Views;
using Rg.Plugins.Popup.Extensions;
using MivoVan.Helpers;
using MivoVan.Models.Api;
using MivoVan;

namespace MivoVan.ViewModels
{
    /// <summary>
    /// Extends ProfileViewModel, whose profile fields (Email, Username, Height, Weight, Images and
    /// the attribute selections) this class reads and writes.
    /// </summary>
    public class ProfileEditViewModel : ProfileViewModel
    {
        /// <summary>
        /// Bound flags that mark the email and username fields as failing validation;
        /// IsProfileDataInvalid sets them again on each save attempt.
        /// </summary>
        bool _emailIsInvalid;
        bool _usernameIsInvalid;
        /// <summary>
        /// Option lists for each attribute picker, filled from the server in LoadAttributes; they
        /// stay null if that request fails.
        /// </summary>
        List<ProfileSubAttribute> _sexualityAttributs;
        List<ProfileSubAttribute> _relationshipStatusAttributs;
        List<ProfileSubAttribute> _lookingForAttributs;
        List<ProfileSubAttribute> _ethnicityAttributs;
        List<ProfileSubAttribute> _bodyTypeAttributs;
        List<ProfileSubAttribute> _genderAttributs;

        MivoVanPickerModel _selectedHeight;
        MivoVanPickerModel _selectedWeight;
        /// <summary>
        /// The image that menu actions and the last completed add refer to; ExecImageAdd,
        /// ExecImageMenu and HandleMenuResult all share it.
        /// </summary>
        ImageModel _selectedImage;
        /// <summary>
        /// A tap sets this to false, and the image menu or the tap itself after its delay sets it
        /// to true, so a tap that overlaps a menu command is dropped.
        /// </summary>
        bool execImageTapHandled = false;
        readonly DeviceMediaService _mediaService;
        /// <summary>
        /// Re-entry guards: while an add or a menu is in progress, further invocations of the same
        /// command return at once.
        /// </summary>
        bool _isExecImageAddBusy;
        bool _imageMenuOpened;
        /// <summary>
        /// Index in Images of the image the menu acts on, and -1 until one is chosen.
        /// HandleMenuResult uses it to flag the profile image and to put a deleted image back if
        /// the server refuses.
        /// </summary>
        int _selectedImageIndex = -1;

        /// <summary>
        /// Messages shown by IsSocialsDataInvalid, one for each social link that fails its
        /// validator.
        /// </summary>
        const string _facebookError = "Facebook profile url should look similar to this: http://facebook.com/example";
        const string _twitterError = "Twitter profile url should look similar to this: http://twitter.com/example";
        const string _instagramError = "Instagram profile url should look similar to this: http://instagram.com/example";
        /// <summary>
        /// Resolved through DependencyService in the constructor; shows a toast while an image
        /// uploads.
        /// </summary>
        readonly Models.IToast _toaster = null;
  
        public ProfileEditViewModel() : base()
        {
            NavigateBlockedUserCommand = new Command(ExecNavigateBlockedUser);
            SaveCommand = new AsyncCommand(ExecSave);
            DeleteAccountCommand = new AsyncCommand(ExecDeleteAccount);
            ImageAddCommand = new AsyncCommand(ExecImageAdd);
            ImageMenuCommand = new AsyncCommand(ExecImageMenu);

            _mediaService = new DeviceMediaService();
            _toaster = DependencyService.Get<Models.IToast>();
                 
            // The picker lists are filled before LoadProfile, so they already exist when
            // SetSelectedHeightWeight assigns the selections.
            LoadWeightHeight();
            LoadProfile();             
        }

        #region Properties

        public bool EmailIsInvalid
        {
            get
            {
                return _emailIsInvalid;
            }
            set
            {
                // An unchanged value returns early, so running validation again with the same
                // result raises no PropertyChanged.
                if (value == _emailIsInvalid)
                    return;

                _emailIsInvalid = value;
                OnPropertyChanged();
            }
        }

        public bool UsernameIsInvalid
        {
            get
            {
                return _usernameIsInvalid;
            }
            set
            {
                if (value == _usernameIsInvalid)
                    return;

                _usernameIsInvalid = value;
                OnPropertyChanged();
            }
        }

        public List<ProfileSubAttribute> SexualityAttributs
        {
            get => _sexualityAttributs;
            set
            {
                // This is a reference comparison: assigning the same list instance raises nothing,
                // while a new list with equal contents still notifies.
                if (_sexualityAttributs == value)
                    return;

                _sexualityAttributs = value;
                OnPropertyChanged();
            }
        }

        public List<ProfileSubAttribute> RelationshipStatusAttributs
        {
            get => _relationshipStatusAttributs;
            set
            {
                if (_relationshipStatusAttributs == value)
                    return;

                _relationshipStatusAttributs = value;
                OnPropertyChanged();
            }
        }

        public List<ProfileSubAttribute> LookingForAttributs
        {
            get => _lookingForAttributs;
            set
            {
                if (_lookingForAttributs == value)
                    return;

                _lookingForAttributs = value;
                OnPropertyChanged();
            }
        }

        public List<ProfileSubAttribute> EthnicityAttributs
        {
            get => _ethnicityAttributs;
            set
            {
                if (_ethnicityAttributs == value)
                    return;

                _ethnicityAttributs = value;
                OnPropertyChanged();
            }
        }

        public List<ProfileSubAttribute> BodyTypeAttributs
        {
            get => _bodyTypeAttributs;
            set
            {
                if (_bodyTypeAttributs == value)
                    return;

                _bodyTypeAttributs = value;
                OnPropertyChanged();
            }
        }

        public List<ProfileSubAttribute> GenderAttributs
        {
            get => _genderAttributs;
            set
            {
                if (_genderAttributs == value)
                    return;

                _genderAttributs = value;
                OnPropertyChanged();
            }
        }

        public MivoVanPickerModel SelectedHeight
        {
            // Unlike the attribute lists, this setter raises PropertyChanged on every assignment,
            // even for the same value.
            get => _selectedHeight; set
            {
                _selectedHeight = value;
                OnPropertyChanged();
            }
        }

        public List<MivoVanPickerModel> HeightItems { get; set; }

        public MivoVanPickerModel SelectedWeight
        {
            get => _selectedWeight;
            set
            {
                _selectedWeight = value; OnPropertyChanged();
            }
        }

        public List<MivoVanPickerModel> WeightItems { get; set; }
        #endregion

        protected override void LoadProfile()
        {
            // Runs the three steps in sequence under the busy indicator. SetSelectedHeightWeight
            // comes last because it reads Height and Weight after LoadProfileAsync has completed.
            ShowBussyIndicatorAsync(async () =>
            {
                await LoadAttributes();
                await LoadProfileAsync();
                SetSelectedHeightWeight();
            });
        }   

        void SetSelectedHeightWeight()
        {
            // The selections are bound properties, so they are assigned on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // A null Height or Weight leaves the matching selection untouched.
                if (Height.HasValue)
                    SelectedHeight = new MivoVanPickerModel()
                    {
                        Name = MesurmentConveters.ToHeightString(Height.Value),
                        Value = Height.Value
                    };

                if (Weight.HasValue)
                {
                    int value = Weight.Value;

                    // In non-metric mode the weight is rounded down to a multiple of ten before it
                    // is shown and selected, e.g. 187 becomes 187 - 7 = 180. Metric values pass
                    // through unchanged.
                    if (!Settings.IsMetricUnits)
                        value -= value % 10;

                    SelectedWeight = new MivoVanPickerModel()
                    {
                        Name = MesurmentConveters.ToWeightString(value),
                        Value = value
                    };
                }
            });
        }

        async Task LoadAttributes()
        {
            var service = new ProfileService();
            var response = await service.GetOptions();

            // On failure no list is assigned and the server message is shown; LoadProfile then
            // goes on to load the profile anyway.
            if (response.IsSuccess)
            {
                GenderAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.Gender);
                BodyTypeAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.BodyType);
                EthnicityAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.Ethnicity);
                LookingForAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.LookingFor);
                SexualityAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.Sexuality);
                RelationshipStatusAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.RelationshipStatus);
            }
            else
            {
                await ShowErrorMessageDialog(response.GetMessage());
            }
        }

        #region Commands
        public ICommand NavigateBlockedUserCommand { get; set; }
        public async void ExecNavigateBlockedUser(object arg)
        {
            CommandInvokedLog(nameof(ProfileEditViewModel), nameof(NavigateBlockedUserCommand));

            // Returns without navigating while IsBusy is set, so repeated taps open only one page.
            if (IsBusy)
                return;

            IsBusy = true;
            await NavigateAsync(false, new BlockedUsersPage
            {
                BackgroundColor = Color.Transparent
            });

            IsBusy = false;
        }

        public ICommand SaveCommand { get; set; }
        async Task ExecSave(object arg)
        {
            CommandInvokedLog(nameof(ProfileEditViewModel), nameof(SaveCommand));

            // Both checks run before anything is sent. The profile check only sets the invalid
            // flags, while the social-link check shows its own dialog.
            if (IsProfileDataInvalid())
                return;

            if (await IsSocialsDataInvalid())
                return;

            await ShowBussyIndicatorAsync(async () =>
            {             
                try
                {
                    ProfileUpdateDto profileDto = new ProfileUpdateDto
                    {
                        UserId = UserId,
                        Username = Username,
                        Email = Email,
                        Headline = Headline,
                        AboutMe = AboutMe,
                        DateOfBirth = DateOfBirth,
                        ShowAge = ShowAge,
                        TwitterLink = Twitter,
                        FacebookLink = Facebook,
                        InstagramLink = Instagram,
                    };

                    // Only attributes the user has chosen are sent; a null selection is left out
                    // of the list.
                    profileDto.SubAttributes = new List<ProfileSubAttribute>();

                    // With metric units on, the values are converted with KgToLbs and CmToInch
                    // before sending; otherwise the picker value goes out as it is.
                    if (SelectedWeight != null)
                        profileDto.Weight = Settings.IsMetricUnits ? MesurmentConveters.KgToLbs(SelectedWeight.Value) : SelectedWeight.Value;

                    if (SelectedHeight != null)
                        profileDto.Height = Settings.IsMetricUnits ? MesurmentConveters.CmToInch(SelectedHeight.Value) : SelectedHeight.Value;

                    if (Gender != null)
                        profileDto.SubAttributes.Add(Gender);

                    if (BodyType != null)
                        profileDto.SubAttributes.Add(BodyType);

                    if (Ethnicity != null)
                        profileDto.SubAttributes.Add(Ethnicity);

                    if (LookingFor != null)
                        profileDto.SubAttributes.Add(LookingFor);

                    if (Sexuality != null)
                        profileDto.SubAttributes.Add(Sexuality);

                    if (RelationshipStatus != null)
                        profileDto.SubAttributes.Add(RelationshipStatus);

                    ProfileService service = new ProfileService();
                    BaseResponse response = await service.Update(profileDto);

                    // On success a NavigationPopMessage is broadcast instead of navigating
                    // directly; a failed response shows the server message and the screen stays
                    // open.
                    if (response.IsSuccess)
                        MessagingCenter.Send<BaseViewModel>(this, "NavigationPopMessage");
                    else
                        await ShowErrorMessageDialog(response.GetMessage());
                }
                catch (Exception)
                {
                    // Any exception thrown while building or sending the update becomes this
                    // generic dialog.
                    await ShowErrorMessageDialog("Unknown error");
                }
            });
        }

        /// <summary>
        /// Handles a tap on an image. It clears execImageTapHandled, waits 300 ms and gives up if a
        /// menu command set the flag in that window, so the menu and the tap action do not both run
        /// for the same gesture.
        /// </summary>
        async Task OpenGallery(object arg)
        {
            CommandInvokedLog(nameof(ProfileEditViewModel), nameof(ImageTapCommand));

            execImageTapHandled = false;
            Console.WriteLine("ExecImageTap");
       
            var image = (ImageModel)arg;
            await Task.Delay(300);

            if (execImageTapHandled)
                return;

            execImageTapHandled = true;

            // An image with an empty id gets a photo picked from the gallery and uploaded; any
            // other image goes to the base tap handling.
            if (image.UserImageId == Guid.Empty)
            {
                var photo = await _mediaService.PickPhotoFromGallery(1920, 100);
                if (photo != null)
                {
                    await ShowBussyIndicatorAsync(async () =>
                    {
                        var service = new ProfileService();
                        var uploadResponse = await service.UploadImage(photo);

                        if (!uploadResponse.IsSuccess)
                        {
                            await ShowErrorMessageDialog(uploadResponse.GetMessage());
                            return;
                        }

                    });
                }
            }
            else
            {
                await base.ExecImageTap(arg);
            }
        }

        public ICommand ImageAddCommand { get; set; }
        async Task ExecImageAdd(object arg)
        {
            // The finally block clears _isExecImageAddBusy, so a failed upload or a thrown
            // exception does not leave the command blocked.
            if (_isExecImageAddBusy)
                return;

            _isExecImageAddBusy = true;
            try
            {
                CommandInvokedLog(nameof(ProfileEditViewModel), nameof(ImageAddCommand));

                Console.WriteLine("ExecImageAdd");
                var photo = await _mediaService.PickPhotoFromGallery(1920, 100);

                if (photo != null)
                {
                    _toaster.SendToast("Uploading and verifying image. It will take a few seconds.");
                    var newImage = new ImageModel();
                    // A disabled loading placeholder is shown right away. It is filled in place
                    // with the server id and path once the upload succeeds, and removed if it fails.
                    newImage.ImagePath = "add_profile_loading.png";
                    newImage.IsEnabled = false;

                    Images.Add(newImage);
                    var service = new ProfileService();
                    var uploadResponse = await service.UploadImage(photo);

                    if (!uploadResponse.IsSuccess)
                    {
                        Images.Remove(newImage);
                        await ShowErrorMessageDialog(uploadResponse.GetMessage());
                        return;
                    }

                    newImage.UserImageId = uploadResponse.UserImageId;
                    newImage.IsEnabled = true;
                    newImage.ImagePath = uploadResponse.ImagePath;
                    // The uploaded image becomes the current selection for later menu actions.
                    _selectedImage = newImage;
                    _selectedImageIndex = 0;
                    
                    // If this is the only image in the list, it is made the profile image at once.
                    // On failure only the server message is shown and IsProfile stays false.
                    if (Images.Count == 1)
                    {          
                        BaseResponse imageResponse = await service.SetProfileImage(newImage.ImagePath);

                        if (imageResponse.IsSuccess)
                        {
                            _selectedImage.IsProfile = true;
                        }
                        else
                        {
                            await ShowErrorMessageDialog(imageResponse.Message);
                        }
                    }
                }
            }
            finally
            {
                _isExecImageAddBusy = false;
            }
        }

        public ICommand ImageMenuCommand { get; set; }
        async Task ExecImageMenu(object arg)
        {            
            if (_imageMenuOpened)
                return;

            _imageMenuOpened = true;

            CommandInvokedLog(nameof(ProfileEditViewModel), nameof(ImageMenuCommand));

            // Marks the tap as handled, so an OpenGallery call still in its 300 ms wait returns
            // without acting.
            execImageTapHandled = true;
            _selectedImage = (ImageModel)arg;
            _selectedImageIndex = Images.IndexOf(_selectedImage);

            var options = new List<OptionsResult>
            {
                OptionsResult.MakeProfilePhoto,
                OptionsResult.DeletePhoto,
                OptionsResult.Cancel
            };

            // The menu offers three choices and HandleMenuResult acts on the one returned; Cancel
            // matches neither branch there, so nothing happens.
            var result = await ModalDialogService.ShowOptionsDialog(options);
            await HandleMenuResult(result);

            // The guard is released only after the chosen action finishes, so the menu cannot
            // reopen during a profile change or a delete.
            _imageMenuOpened = false;
        }

        async Task HandleMenuResult(OptionsResult result)
        {
            if (result == OptionsResult.MakeProfilePhoto)
            {
                await ShowBussyIndicatorAsync(async () =>
                {
                    var service = new ProfileService();

                    // The profile flag is moved before the request so the UI updates at once. If
                    // the server refuses, the flag goes back to the previous profile image.
                    int currentIndex = _selectedImageIndex;
                    var previousProfileImage = Images.FirstOrDefault(x => x.IsProfile);

                    if (previousProfileImage != null)
                        previousProfileImage.IsProfile = false;

                    // currentIndex was captured before the await, so the rollback clears the same
                    // slot even if _selectedImageIndex changes during the request.
                    Images[currentIndex].IsProfile = true;

                    BaseResponse imageResponse = await service.SetProfileImage(_selectedImage.ImagePath);

                    if (!imageResponse.IsSuccess)
                    {
                        await ShowErrorMessageDialog(imageResponse.Message);
                        Images[currentIndex].IsProfile = false;
                        if (previousProfileImage != null)
                            previousProfileImage.IsProfile = true;
                    }

                    // FiltersUpdatedMessage is sent whether the change succeeded or was rolled
                    // back.
                    MessagingCenter.Send<BaseViewModel>(this, "FiltersUpdatedMessage");
                });
            }
            else if (result == OptionsResult.DeletePhoto)
            {
                bool sure = await ShowQuestionDialog("Delete Image", "Are you sure you want to remove image?", "Yes", "No");

                // Declining the confirmation leaves the list and the server untouched.
                if (sure)
                {
                    // The image leaves the list before the request so it disappears at once; if
                    // the server refuses, it goes back at its old position from
                    // _selectedImageIndex.
                    Images.Remove(_selectedImage);

                    var service = new ProfileService();
                    BaseResponse response = await service.DeleteImage(_selectedImage.UserImageId);

                    if (!response.IsSuccess)
                    {
                        Images.Insert(_selectedImageIndex, _selectedImage);
                        await ShowErrorMessageDialog(response.GetMessage());
                    }
                }
            }
        }

        public ICommand DeleteAccountCommand { get; set; }
        async Task ExecDeleteAccount(object arg)
        {
            CommandInvokedLog(nameof(ProfileEditViewModel), nameof(DeleteAccountCommand));

            // The connection check comes before the confirmation, so an offline user is never
            // asked.
            if (!Settings.IsConnected)
            {
                await ShowErrorMessageDialog("You must be connected to the internet to delete your profile!");
                return;
            }

            var deleteAccount = await ShowQuestionDialog("Delete account", "Are you sure you want to delete your account?", "Yes", "No");

            if (deleteAccount)
            {
                await ShowBussyIndicatorAsync(async () =>
                {
                    // Deleting the account and clearing local data are left to the App instance.
                    var app = Application.Current as App;
                    await app.ClearDataAndDeleteAccount();
                });
            }
        }
        #endregion

        void LoadWeightHeight()
        {
            HeightItems = MesurmentConveters.GetHeightList();
            WeightItems = MesurmentConveters.GetWeightList();
        }

        bool IsProfileDataInvalid()
        {
            // Both flags are assigned before returning, so the email and username fields are
            // marked together instead of only the first failing one. An empty email fails without
            // calling the validator.
            EmailIsInvalid = string.IsNullOrEmpty(Email) || !Validations.IsEmailValid(Email);
            UsernameIsInvalid = string.IsNullOrEmpty(Username);
            return EmailIsInvalid || UsernameIsInvalid;
        }

        async Task<bool> IsSocialsDataInvalid()
        {
            var sb = new StringBuilder();

            // Empty links are not validated. Each failing link adds its message plus a newline,
            // and AppendLine adds another, so with two bad links the dialog shows both messages
            // separated by an empty line.
            if (!string.IsNullOrEmpty(Facebook) && !Validations.IsFacebookProfileValid(Facebook))
                sb.AppendLine(_facebookError + Environment.NewLine);

            if (!string.IsNullOrEmpty(Twitter) && !Validations.IsTwitterProfileValid(Twitter))
                sb.AppendLine(_twitterError + Environment.NewLine);

            if (!string.IsNullOrEmpty(Instagram) && !Validations.IsInstagramProfileValid(Instagram))
                sb.AppendLine(_instagramError + Environment.NewLine);

            // A non-empty builder means at least one link failed; the combined text is shown once
            // and the save is stopped.
            var isInvalid = sb.Length > 0;

            if (isInvalid)
                await ShowErrorMessageDialog(sb.ToString());

            return isInvalid;
        }
    }
}
