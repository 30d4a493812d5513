/*
 * Backs a profile screen. LoadProfileAsync fetches one user's profile by UserGuid through
 * ProfileService, converts units and trims text, then sends each value through a property setter.
 * Each setter raises change notifications for its field and for every visibility flag and
 * formatted string derived from it. UserGuid must be set before loading, because loading,
 * favoriting and blocking all read it. Commands act on the loaded user: toggling favorite, opening
 * links, chat, report and block flows, and a photo gallery, with page navigation sent as
 * MessagingCenter messages.
 */
using MivoVan.Helpers;
using MivoVan.Helpers.Messaging;
using MivoVan.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Models.Api.Profile;
using MivoVan.Services;
using MivoVan.UserControls;
using MivoVan.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ImageSource = Xamarin.Forms.ImageSource;
using Xamarin.Forms.Internals;

namespace MivoVan.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Upper bounds enforced by the Headline and AboutMe setters. LoadProfileAsync also
        /// truncates server text to these lengths, so loading a long text does not trigger the
        /// limit dialog.
        /// </summary>
        const int MaxHeadlineLength = 150;
        const int MaxAboutMeLength = 500;

        private string _email;
        private string _username;
        private string _distance; 
        private string _headline;
        private string _aboutMe;
        private ProfileSubAttribute _gender;
        private DateTime? _dateOfBirth;
        private ProfileSubAttribute _lookingFor;
        private bool _showAge;
        private ProfileSubAttribute _sexuality;
        private ProfileSubAttribute _relationshipStatus;
        private ProfileSubAttribute _ethnicity;
        private ProfileSubAttribute _bodyType;
        private int? _height;
        private int? _weight;
        private string _facebook;
        private string _twitter;
        private string _instagram;
        private bool _online;
        /// <summary>
        /// Starts true and no code in this class changes it, so any other value is set from outside
        /// the class.
        /// </summary>
        private bool _isOwnProfile = true;
        private bool _isFavorite;
        private bool _isDistanceVisable;

        /// <summary>
        /// Filled from the profile response during a successful load. It is a plain field with no
        /// change notification, so bindings cannot observe it.
        /// </summary>
        protected string UserId;
        /// <summary>
        /// Identifies whose profile is loaded and which user the favorite, block, report and chat
        /// actions target.
        /// </summary>
        private Guid _userGuid;
        private int _position;

        #region Calculated Properties
        public ObservableCollectionEx<ImageModel> Images { get; private set; }
        /// <summary>
        /// Current photo index. Setting it also raises Number, since that label is derived from
        /// Position.
        /// </summary>
        public int Position
        {
            get { return _position; }
            set
            {
                if (_position == value)
                    return;

                _position = value;
                OnPropertyChanged(nameof(Position));
                OnPropertyChanged(nameof(Number));
            }
        }

        /// <summary>
        /// One-based position over the photo count; Position 0 with 3 images gives "1/3". This is
        /// raised when Position or Images changes.
        /// </summary>
        public string Number => $"{Position + 1}/{Images.Count}";

        /// <summary>
        /// Empty string when no birth date is set, otherwise the YearsPassed count as text. The
        /// DateOfBirth setter raises Age, so the label follows every date change.
        /// </summary>
        public string Age
        {
            get
            {
                if (!DateOfBirth.HasValue)
                {
                    return "";
                }
                return DateOfBirth.Value.YearsPassed().ToString();
            }
        }
            
        /// <summary>
        /// Null means no link. LoadProfileAsync maps blank links to null, so whitespace-only links
        /// also stay hidden.
        /// </summary>
        public bool IsFacebookVisible
        {
            get { return Facebook == null ? false : true; }
        }

        public bool IsTwitterVisible
        {
            get { return Twitter == null ? false : true; }
        }

        public bool IsInstagramVisible
        {
            get { return Instagram == null ? false : true; }
        }

        /// <summary>
        /// True when at least one social link is set. Each link setter raises this flag along with
        /// its own visibility flag.
        /// </summary>
        public bool IsSocialsVisible
        {
            get { return IsFacebookVisible || IsTwitterVisible || IsInstagramVisible; }
        }
        #endregion

        #region Bindings

        #region Profile details
        public string Email
        {
            get { return _email; }
            set
            {
                if (value == _email)
                    return;

                _email = value;
                OnPropertyChanged(nameof(Email));
            }
        }

        public string Username
        {
            get { return _username; }
            set
            {
                if (value == _username)
                    return;

                _username = value;
                OnPropertyChanged(nameof(Username));
            }
        }

        /// <summary>
        /// Holds the finished text built in LoadProfileAsync, unit suffix included.
        /// </summary>
        public string Distance
        {
            get { return _distance; }
            set
            {
                if (value == _distance)
                    return;

                _distance = value;
                OnPropertyChanged(nameof(Distance));
            }
        }
        #endregion

        #region Personal info
        /// <summary>
        /// Section flag: true when any personal field is present, or when ShowAge is on even if
        /// every other personal field is empty. Every setter that feeds it raises it.
        /// </summary>
        public bool IsPersonalInfoVisible
        {
            get { return IsHeadlineVisible || IsAboutMeVisible || IsGenderVisible || IsDateOfBirthVisible || IsLookingForVisible || ShowAge; }
        }

        public bool IsHeadlineVisible
        {
            get { return !string.IsNullOrWhiteSpace(Headline); }
        }

        /// <summary>
        /// Values longer than MaxHeadlineLength are rejected with a dialog and the old text is
        /// kept. The notifications still fire in that case, so a bound editor reads back the stored
        /// value instead of keeping the rejected text.
        /// </summary>
        public string Headline
        {
            get { return _headline; }
            set
            {
                if (value == _headline)
                    return;

                // The null-conditional comparison is false for null, so null is accepted and
                // clears the headline.
                if (value?.Length > MaxHeadlineLength)
                {
                    ShowMessageDialog(AppResources.GetString("Appname") ?? "", "Maximum character limit reached!", "OK");
                }
                else
                    _headline = value;

                OnPropertyChanged(nameof(Headline));
                OnPropertyChanged(nameof(IsHeadlineVisible));
                OnPropertyChanged(nameof(IsPersonalInfoVisible));
            }
        }

        public bool IsAboutMeVisible
        {
            get { return !string.IsNullOrWhiteSpace(AboutMe); }
        }

        /// <summary>
        /// Same rule as Headline with a 500-character limit. For example, pasting 501 characters
        /// shows the dialog and leaves the previous text in place.
        /// </summary>
        public string AboutMe
        {
            get { return _aboutMe; }
            set
            {
                if (value == _aboutMe)
                    return;

                if (value?.Length > MaxAboutMeLength)
                {
                    ShowMessageDialog(AppResources.GetString("Appname") ?? "", "Maximum character limit reached!", "OK");
                }
                else
                    _aboutMe = value;

                OnPropertyChanged(nameof(AboutMe));
                OnPropertyChanged(nameof(IsAboutMeVisible));
                OnPropertyChanged(nameof(IsPersonalInfoVisible));
            }
        }

        public bool IsGenderVisible
        {
            get { return Gender == null ? false : true; }
        }

        public ProfileSubAttribute Gender
        {
            get { return _gender; }
            set
            {
                // Static object.Equals handles null on either side, so setting an already-null
                // attribute to null returns early without notifications.
                if (Equals(value, _gender))
                    return;

                _gender = value;
                OnPropertyChanged(nameof(Gender));
                OnPropertyChanged(nameof(IsGenderVisible));
                OnPropertyChanged(nameof(IsPersonalInfoVisible));
            }
        }

        public bool IsDateOfBirthVisible
        {
            get { return DateOfBirth == null ? false : true; }
        }

        /// <summary>
        /// Rejects null and ages under 18: both show an error dialog and store null. The equality
        /// check runs first, so assigning null when the stored value is already null returns
        /// without a dialog, while clearing an existing date does show it.
        /// </summary>
        public DateTime? DateOfBirth
        {
            get { return _dateOfBirth; }
            set
            {
                if (value == _dateOfBirth)
                    return;

                // Example: a date that YearsPassed reports as 17 is replaced by null, so
                // IsDateOfBirthVisible becomes false and Age becomes empty.
                if (value == null || value.Value.YearsPassed() < 18)
                {
                    ShowErrorMessageDialog("Must be age 18 or older.");
                    _dateOfBirth = null;
                }
                else
                    _dateOfBirth = value;

                // These fire on both branches, so the date editor and every derived label resync
                // with the value actually stored.
                OnPropertyChanged(nameof(DateOfBirth));
                OnPropertyChanged(nameof(DateOfBirthString));
                OnPropertyChanged(nameof(Age));
                OnPropertyChanged(nameof(IsDateOfBirthVisible));
                OnPropertyChanged(nameof(IsPersonalInfoVisible));
            }
        }

        /// <summary>
        /// Formats only the date part with the current culture's short pattern. If that throws, it
        /// falls back to month/day/year without padding, so 5 March 1990 gives 3/5/1990.
        /// </summary>
        public string DateOfBirthString
        {
            get
            {
                if (DateOfBirth != null)
                {
                    var date = DateOfBirth.Value.Date;
                    try
                    {
                        return date.ToShortDateString();
                    }
                    catch
                    {
                        return $"{date.Month}/{date.Day}/{date.Year}";
                    }
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        public bool IsLookingForVisible
        {
            get { return LookingFor == null ? false : true; }
        }

        public ProfileSubAttribute LookingFor
        {
            get { return _lookingFor; }
            set
            {
                if (Equals(value, _lookingFor))
                    return;

                _lookingFor = value;
                OnPropertyChanged(nameof(LookingFor));
                OnPropertyChanged(nameof(IsLookingForVisible));
                OnPropertyChanged(nameof(IsPersonalInfoVisible));
            }
        }

        public bool ShowAge
        {
            get { return _showAge; }
            set
            {
                if (value == _showAge)
                    return;

                _showAge = value;
                OnPropertyChanged(nameof(ShowAge));
                OnPropertyChanged(nameof(IsPersonalInfoVisible));
            }
        }
        #endregion

        #region Basic info
        /// <summary>
        /// True when any of the six basic fields is set. Each of their setters raises it.
        /// </summary>
        public bool IsBasicInfoVisible
        {
            get { return IsSexualityVisible || IsRelationshipStatusVisible || IsEthnicityVisible || IsBodyTypeVisible || IsHeightVisible || IsWeightVisible; }
        }

        public bool IsSexualityVisible
        {
            get { return Sexuality == null ? false : true; }
        }

        public ProfileSubAttribute Sexuality
        {
            get { return _sexuality; }
            set
            {
                if (Equals(value, _sexuality))
                    return;

                _sexuality = value;
                OnPropertyChanged(nameof(Sexuality));
                OnPropertyChanged(nameof(IsSexualityVisible));
                OnPropertyChanged(nameof(IsBasicInfoVisible));
            }
        }

        public bool IsRelationshipStatusVisible
        {
            get { return RelationshipStatus == null ? false : true; }
        }

        public ProfileSubAttribute RelationshipStatus
        {
            get { return _relationshipStatus; }
            set
            {
                if (Equals(value, _relationshipStatus))
                    return;

                _relationshipStatus = value;
                OnPropertyChanged(nameof(RelationshipStatus));
                OnPropertyChanged(nameof(IsRelationshipStatusVisible));
                OnPropertyChanged(nameof(IsBasicInfoVisible));
            }
        }

        public bool IsEthnicityVisible
        {
            get { return Ethnicity == null ? false : true; }
        }

        public ProfileSubAttribute Ethnicity
        {
            get { return _ethnicity; }
            set
            {
                if (Equals(value, _ethnicity))
                    return;

                _ethnicity = value;
                OnPropertyChanged(nameof(Ethnicity));
                OnPropertyChanged(nameof(IsEthnicityVisible));
                OnPropertyChanged(nameof(IsBasicInfoVisible));
            }
        }

        public bool IsBodyTypeVisible
        {
            get { return BodyType == null ? false : true; }
        }

        public ProfileSubAttribute BodyType
        {
            get { return _bodyType; }
            set
            {
                if (Equals(value, _bodyType))
                    return;

                _bodyType = value;
                OnPropertyChanged(nameof(BodyType));
                OnPropertyChanged(nameof(IsBodyTypeVisible));
                OnPropertyChanged(nameof(IsBasicInfoVisible));
            }
        }

        public bool IsHeightVisible
        {
            get { return Height == null ? false : true; }
        }

        /// <summary>
        /// Holds the number in whichever unit LoadProfileAsync chose: inches when
        /// Settings.IsMetricUnits is false, centimetres from InchToCm otherwise. It also raises
        /// HeightFormated, so the display text follows.
        /// </summary>
        public int? Height
        {
            get { return _height; }
            set
            {
                if (value == _height)
                    return;

                _height = value;
                OnPropertyChanged(nameof(Height));
                OnPropertyChanged(nameof(HeightFormated));
                OnPropertyChanged(nameof(IsHeightVisible));
                OnPropertyChanged(nameof(IsBasicInfoVisible));
            }
        }

        /// <summary>
        /// Null when no height is set, so a bound label shows nothing. Otherwise the text comes
        /// from MesurmentConveters.ToHeightString.
        /// </summary>
        public string HeightFormated
        {
            get
            {
                if (!_height.HasValue)
                    return null;
                
                return MesurmentConveters.ToHeightString((int)_height);
            }
        }

        public bool IsWeightVisible
        {
            get { return Weight == null ? false : true; }
        }

        /// <summary>
        /// Pounds for imperial and kilograms from LbsToKg for metric, as set by LoadProfileAsync.
        /// The formatted string and both visibility flags are raised with it.
        /// </summary>
        public int? Weight
        {
            get { return _weight; }
            set
            {
                if (value == _weight)
                    return;

                _weight = value;
                OnPropertyChanged(nameof(Weight));
                OnPropertyChanged(nameof(WeightFormated));
                OnPropertyChanged(nameof(IsWeightVisible));
                OnPropertyChanged(nameof(IsBasicInfoVisible));
            }
        }

        public string WeightFormated
        {
            get
            {
                if (!_weight.HasValue)
                    return null;

                return MesurmentConveters.ToWeightString((int)_weight);
            }
        }
        #endregion

        #region Online status
        public bool Online
        {
            get { return _online; }
            set
            {
                if (value == _online)
                    return;

                _online = value;
                OnPropertyChanged(nameof(Online));
            }
        }
        #endregion

        #region Socials
        public string Facebook
        {
            get { return _facebook; }
            set
            {
                if (value == _facebook)
                    return;

                _facebook = value;
                OnPropertyChanged(nameof(Facebook));
                OnPropertyChanged(nameof(IsFacebookVisible));
                OnPropertyChanged(nameof(IsSocialsVisible));
            }
        }

        public string Twitter
        {
            get { return _twitter; }
            set
            {
                if (value == _twitter)
                    return;

                _twitter = value;
                OnPropertyChanged(nameof(Twitter));
                OnPropertyChanged(nameof(IsTwitterVisible));
                OnPropertyChanged(nameof(IsSocialsVisible));
            }
        }

        public string Instagram
        {
            get { return _instagram; }
            set
            {
                if (value == _instagram)
                    return;

                _instagram = value;
                OnPropertyChanged(nameof(Instagram));
                OnPropertyChanged(nameof(IsInstagramVisible));
                OnPropertyChanged(nameof(IsSocialsVisible));
            }
        }
        #endregion

        public bool IsOwnProfile
        {
            get { return _isOwnProfile; }
            set
            {
                if (value == _isOwnProfile)
                    return;

                _isOwnProfile = value;
                OnPropertyChanged(nameof(IsOwnProfile));
            }
        }

        /// <summary>
        /// The setter raises no notification. Set it before LoadProfileAsync, which passes the
        /// backing field to ProfileService.Get.
        /// </summary>
        public Guid UserGuid
        {
            get { return _userGuid; }
            set { _userGuid = value; }
        }

        /// <summary>
        /// Also raises IsFavoriteIcon, so the icon swaps whenever the favorite state changes,
        /// whether from loading or from FavoriteCommand.
        /// </summary>
        public bool IsFavorite
        {
            get { return _isFavorite; }
            set
            {
                if (value == _isFavorite)
                    return;

                _isFavorite = value;
                OnPropertyChanged(nameof(IsFavorite));
                OnPropertyChanged(nameof(IsFavoriteIcon));
            }
        }

        /// <summary>
        /// Set during loading to the inverse of CanNotCalculateDistance.
        /// </summary>
        public bool IsDistanceVisable
        {
            get { return _isDistanceVisable; }
            set
            {
                if (value == _isDistanceVisable)
                    return;

                _isDistanceVisable = value;
                OnPropertyChanged(nameof(IsDistanceVisable));
            }
        }
        #endregion

        #region Bindings Properties
        /// <summary>
        /// Kilometres per statute mile. LoadProfileAsync divides the kilometre distance by this for
        /// imperial display.
        /// </summary>
        private const float KmPerMile = 1.609344f;

        /// <summary>
        /// Images is created once here and is later only cleared or refilled, so this one
        /// CollectionChanged subscription keeps Number in step with every change to the photo list.
        /// </summary>
        public ProfileViewModel()
        {
            Images = new ObservableCollectionEx<ImageModel>();
            Images.CollectionChanged += (sender, e) => OnPropertyChanged(nameof(Number));
        }

        public ImageSource IsFavoriteIcon
        {
            // Picks one of two image files based on IsFavorite.
            get { return IsFavorite ? ImageSource.FromFile("favorite_mark.png" ): ImageSource.FromFile("favorite.png"); }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Each read of the property builds a new Command. The same holds for every command
        /// property below.
        /// </summary>
        public ICommand OpenLinkCommand
        {
            get { return new Command<string>(async link => await ExecOpenLink(link)); }
        }

        /// <summary>
        /// A null or malformed link makes the Uri constructor throw. That, like any other failure
        /// while opening, ends in an error dialog instead of an exception.
        /// </summary>
        async Task ExecOpenLink(string link)
        {
            CommandInvokedLog(nameof(ProfileViewModel), nameof(OpenLinkCommand));
            try
            {
                Device.OpenUri(new Uri(link));
            }
            catch
            {
                await ShowErrorMessageDialog("Error opening link");
            }
        }

        public ICommand FavoriteCommand
        {
            get { return new Command(ExecFavorite); }
        }

        /// <summary>
        /// Chooses remove or add from the current IsFavorite value and flips the local flag only
        /// when the service reports success. On failure the server message is shown and the flag
        /// stays as it was. Both branches run inside the busy indicator.
        /// </summary>
        async void ExecFavorite()
        {
            CommandInvokedLog(nameof(ProfileViewModel), nameof(FavoriteCommand));

            if (IsFavorite)
            {
                await ShowBussyIndicatorAsync(async () =>
                {
                    var profileService = new ProfileService();
                    var response = await profileService.RemoveFromFavorites(_userGuid);
                    if (!response.IsSuccess)
                        await ShowErrorMessageDialog(response.GetMessage());
                    else
                        IsFavorite = false;
                });
            }

            else
            {
                await ShowBussyIndicatorAsync(async () =>
                {
                    var profileService = new ProfileService();
                    var response = await profileService.AddToFavorites(_userGuid);
                    if (!response.IsSuccess)
                        await ShowErrorMessageDialog(response.GetMessage());
                    else
                        IsFavorite = true;
                });
            }
        }
        public ICommand OpenChatCommand
        {
            get { return new Command(ExecOpenChat); }
        }


        /// <summary>
        /// Syncs the chat service first, then creates the chat room page and points its view model
        /// at this user, with the username as title. The page goes to whatever listens for
        /// NavigationPush, and all of it runs under the busy indicator so the sync delay shows
        /// progress.
        /// </summary>
        private async void ExecOpenChat()
        {
            CommandInvokedLog(nameof(ProfileViewModel), nameof(OpenChatCommand));

            await ShowBussyIndicatorAsync(async () =>
            {
                var chatService = await ChatService.GetInstance();
                await chatService.SyncAsync(true);

                var page = new ChatRoomPage()
                {
                    BackgroundColor = Color.Transparent
                };
                var viewModel = page.BindingContext as ChatRoomViewModel;
                viewModel.ReceiverGuid = UserGuid;
                viewModel.Title = Username;
                MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, MessengerMessageConstant.NavigationPush, new NavigationPushMessageArgs()
                {
                    Page = page
                });
            });
        }
        public ICommand ReportUserCommand
        {
            get { return new Commands.AsyncCommand(async param => await ExecReportUser()); }
        }

        /// <summary>
        /// Opens the report page without a service call. The page's view model receives this user's
        /// guid and name, and navigation goes through the NavigationPush message.
        /// </summary>
        public async Task ExecReportUser()
        {
            CommandInvokedLog(nameof(ProfileViewModel), nameof(ReportUserCommand));

            var page = new ReportUserPage()
            {
                BackgroundColor = Color.Transparent
            };
            var viewModel = page.BindingContext as ReportUserViewModel;
            viewModel.UserGuid = UserGuid;
            viewModel.UserName = Username;
            MessagingCenter.Send<BaseViewModel, NavigationPushMessageArgs>(this, MessengerMessageConstant.NavigationPush, new NavigationPushMessageArgs()
            {
                Page = page
            });
        }

        public ICommand BlockUserCommand
        {
            get { return new Commands.AsyncCommand(async param => await ExecBlockUser()); }
        }

        /// <summary>
        /// Only a confirmed dialog leads to the block request; answering No does nothing.
        /// </summary>
        public async Task ExecBlockUser()
        {
            CommandInvokedLog(nameof(ProfileViewModel), nameof(BlockUserCommand));

            if (await ShowQuestionDialog("Block", "Are you sure you want to block this user?", "Yes", "No"))
            {
                await ShowBussyIndicatorAsync(async () =>
                {
                    var profileService = new ProfileService();
                    var response = await profileService.BlockUser(UserGuid);
                    if (response.IsSuccess)
                    {
                        // Filters are refreshed first so lists drop the blocked user, then this
                        // page is popped. On failure the user stays on the page and sees the error.
                        MessagingCenter.Send<BaseViewModel>(this, MessengerMessageConstant.FiltersUpdated);

                        MessagingCenter.Send<BaseViewModel>(this, MessengerMessageConstant.NavigationPop);
                    }
                    else
                    {
                        await ShowErrorMessageDialog(response.GetMessage());
                    }
                });
            }
        }

        public ICommand ShowReportMenuCommand
        {
            get { return new Commands.AsyncCommand(async param => await ExecShowReportMenu()); }
        }

        /// <summary>
        /// Offers block, report and cancel. Cancel, or any other result, matches no case, so the
        /// menu simply closes.
        /// </summary>
        public async Task ExecShowReportMenu()
        {
            CommandInvokedLog(nameof(ProfileViewModel), nameof(ShowReportMenuCommand));

            var options = new List<OptionsResult>();
            options.Add(OptionsResult.BlockUser);
            options.Add(OptionsResult.ReportUser);
            options.Add(OptionsResult.Cancel);

            var result = await ModalDialogService.ShowOptionsDialog(options);
            switch (result)
            {
                case OptionsResult.BlockUser:
                    await ExecBlockUser();
                    break;

                case OptionsResult.ReportUser:
                    await ExecReportUser();
                    break;
            }
        }

        public ICommand ImageTapCommand
        {
            get { return new Commands.AsyncCommand(ExecImageTap); }
        }

        /// <summary>
        /// Opens the gallery at the tapped photo, finding its index by path, so if two images share
        /// a path the gallery opens at the first one. A path not in Images (index -1) or an
        /// argument that is not an ImageModel does nothing. The method is virtual so subclasses can
        /// change tap handling.
        /// </summary>
        protected virtual async Task ExecImageTap(object arg)
        {
            CommandInvokedLog(nameof(ProfileViewModel), nameof(ImageTapCommand));

            if (arg is ImageModel image)
            {
                var imageUrlCollection = Images.Select(x => x.ImagePath).ToList();
                var imageIndex = imageUrlCollection.IndexOf(image.ImagePath);
                if (imageIndex != -1)
                {
                    var modalPage = new ImageGalleryModalDialog(imageUrlCollection, imageIndex);
                    await PopupNavigation.PushAsync(modalPage);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Starts the load under the busy indicator without awaiting it, so the method returns
        /// before the profile arrives. LoadProfileWithIndicatiorAsync is the awaitable form.
        /// </summary>
        protected virtual void LoadProfile()
        {
            ShowBussyIndicatorAsync(async () =>
            {
                await  LoadProfileAsync();
            });
        }
        public async Task LoadProfileWithIndicatiorAsync()
        {
            await ShowBussyIndicatorAsync(async () =>
            {
                await LoadProfileAsync();
            });
        }
        /// <summary>
        /// Loads the profile for _userGuid and sends every field through its setter so all
        /// notifications fire. On failure it sends HideBlockedProfile, shows the server message and
        /// logs it, leaving earlier values as they were.
        /// </summary>
        protected async Task LoadProfileAsync()
        {
            MethodEnteringLog(nameof(ProfileViewModel), nameof(LoadProfileAsync));

           
            var profileService = new ProfileService();
            var profileResponse = await profileService.Get(_userGuid);
            if (profileResponse.IsSuccess)
            {
                UserId = profileResponse.UserId;
                Email = profileResponse.Email;
                Username = profileResponse.Username;
                // Truncating first keeps the setter's limit check from firing: a 200-character
                // headline is stored as its first 150 characters without a dialog.
                Headline = profileResponse.Headline == null ? null : profileResponse.Headline.Substring(0, Math.Min(profileResponse.Headline.Length, MaxHeadlineLength)); 
                AboutMe = profileResponse.AboutMe == null ? null : profileResponse.AboutMe.Substring(0, Math.Min(profileResponse.AboutMe.Length, MaxAboutMeLength));
                Gender = profileResponse.GetSubAttributeValue(Models.Api.Profile.Attribute.Gender);
                // Goes through the age-checking setter, so a missing or under-18 date from the
                // server shows the error dialog, unless the stored value is already null.
                DateOfBirth = profileResponse.DateOfBirth;
                LookingFor = profileResponse.GetSubAttributeValue(Models.Api.Profile.Attribute.LookingFor);
                ShowAge = profileResponse.ShowAge;
                Sexuality = profileResponse.GetSubAttributeValue(Models.Api.Profile.Attribute.Sexuality);
                RelationshipStatus = profileResponse.GetSubAttributeValue(Models.Api.Profile.Attribute.RelationshipStatus);
                Ethnicity = profileResponse.GetSubAttributeValue(Models.Api.Profile.Attribute.Ethnicity);
                BodyType = profileResponse.GetSubAttributeValue(Models.Api.Profile.Attribute.BodyType);
                // Server values are treated as inches and pounds. They pass through unchanged for
                // imperial display and are converted for metric.
                Height = !Settings.IsMetricUnits ? (int?)profileResponse.Height : MesurmentConveters.InchToCm(profileResponse.Height);
                Weight = !Settings.IsMetricUnits ? (int?)profileResponse.Weight : MesurmentConveters.LbsToKg(profileResponse.Weight);
                // Blank or whitespace links become null so the visibility flags hide them.
                Facebook = string.IsNullOrWhiteSpace(profileResponse.FacebookLink) ? null : profileResponse.FacebookLink;
                Twitter = string.IsNullOrWhiteSpace(profileResponse.TwitterLink) ? null : profileResponse.TwitterLink;
                Instagram = string.IsNullOrWhiteSpace(profileResponse.InstagramLink) ? null : profileResponse.InstagramLink;
                Online = profileResponse.Online;
                IsFavorite = profileResponse.IsFavorite;

                IsDistanceVisable = !profileResponse.CanNotCalculateDistance;
                
                // The response distance is treated as kilometres. For example, 16.09344 shows as
                // "16.09 km away" in metric, or is divided by KmPerMile to give "10.00 miles
                // away". F2 uses the current culture's decimal separator.
                string distance;
                if (Settings.IsMetricUnits)
                {
                    distance = profileResponse.Distance.ToString("F2") + " km away";
                }
                else
                {
                    distance = (profileResponse.Distance / KmPerMile).ToString("F2") + " miles away";
                }

                Distance = distance;
                
                // A blocked profile still gets every field filled; this message only tells
                // listeners to hide it.
                if (profileResponse.Blocked)
                {
                    MessagingCenter.Send(this, MessengerMessageConstant.HideBlockedProfile);
                }

                // Cleared before refilling so a reload never appends to the previous photos.
                Images.Clear();
                if (profileResponse.UserImages.Count == 0)
                {
                    // The placeholder is added only when the runtime type is exactly
                    // ProfileViewModel. Subclasses get an empty list when there are no photos.
                    if (GetType() == typeof(ProfileViewModel))
                        Images.Add(new ImageModel() { ImagePath = "loading.png" });
                }
                else
                {
                    // IsProfile marks each photo whose path equals ProfileImageUrl.
                    Images.AddRangeWithNotification(profileResponse.UserImages.Select((x, index) =>  new ImageModel()
                    {
                        UserImageId = x.UserImageId,
                        ImagePath = x.ImagePath,
                        IsProfile = profileResponse.ProfileImageUrl == x.ImagePath
                    }));
                }
            }
            else
            {
                
              // Failure sends the same message as a blocked profile, so listeners hide the view
              // when the profile cannot be loaded.
              MessagingCenter.Send(this, MessengerMessageConstant.HideBlockedProfile);

             
              await ShowErrorMessageDialog(profileResponse.GetMessage());
              App.NLogLogger.Info("{0} => Exiting: {1}. Error: {2}", nameof(ProfileViewModel), nameof(LoadProfileAsync), profileResponse.GetMessage());
            }


            // Reached on both branches, so every call logs its exit.
            MethodExitingLog(nameof(ProfileViewModel), nameof(LoadProfileAsync));
        }
        #endregion
    }
}
