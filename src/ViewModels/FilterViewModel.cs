/*
 * Lets the user pick profile search filters, such as age, weight, height, gender, body type,
 * ethnicity, sexuality, relationship status and looking-for, plus new, favorite and online flags,
 * and stores them on the running App as a UsersFilterModel. The constructor starts
 * LoadFilterAttributes, which fills the height list, fetches the option lists from ProfileService
 * and then restores any saved filters by matching Ids and values against those lists. Apply
 * converts metric heights and weights to inches and pounds, replaces app.Filters, and sends an
 * update message and a pop message. Clear resets every selection and then runs Apply.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using MivoVan.Helpers;
using MivoVan.Models;
using MivoVan.Models.Api.Profile;
using MivoVan.Models.Api.User;
using MivoVan.Services;
using MivoVan.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
#pragma warning disable CS4014

namespace MivoVan.ViewModels
{
    public class FilterViewModel : BaseViewModel
    {

        #region fields

        /// <summary>
        /// Option lists from the server's profile options; LoadStoredFilters looks selections up in
        /// these lists by Id, so a restored selection is one of the items the pickers hold.
        /// </summary>
        private List<ProfileSubAttribute> _sexualityAttributs;
        private List<ProfileSubAttribute> _relationshipStatusAttributs;
        private List<ProfileSubAttribute> _lookingForAttributs;
        private List<ProfileSubAttribute> _ethnicityAttributs;
        private List<ProfileSubAttribute> _bodyTypeAttributs;
        private List<ProfileSubAttribute> _genderAttributs;


        /// <summary>
        /// Picked from HeightItems; ExecApply reads Value as centimetres in metric mode and inches
        /// otherwise.
        /// </summary>
        private MivoVanPickerModel _selectedMinHeight;
        private MivoVanPickerModel _selectedMaxHeight;

        /// <summary>
        /// Null means no age filter is sent.
        /// </summary>
        private RangeValue _ageRange;

        /// <summary>
        /// Kilograms in metric mode, pounds otherwise; null means no weight filter is sent.
        /// </summary>
        private RangeValue _weightRange;



        /// <summary>
        /// Each null selection leaves that attribute out of the filter model.
        /// </summary>
        private ProfileSubAttribute _sexuality;
        private ProfileSubAttribute _relationship;
        private ProfileSubAttribute _lookingFor;
        private ProfileSubAttribute _ethnicity;
        private ProfileSubAttribute _bodyType;
        private ProfileSubAttribute _gender;

        /// <summary>
        /// True adds the flag to the filter; false leaves the flag out rather than sending false.
        /// </summary>
        private bool _newUsers;
        private bool _favorites;
        private bool _online;

        #endregion

        #region Constructor and Destructor

        public FilterViewModel()
        {
            LoadFilterAttributes();
        }

        #endregion

        #region Propities

        /// <summary>
        /// Each list setter skips the change notification when given the same list instance.
        /// </summary>
        public List<ProfileSubAttribute> SexualityAttributs
        {
            get { return _sexualityAttributs; }
            set
            {
                if (_sexualityAttributs == value)
                    return;

                _sexualityAttributs = value;
                OnPropertyChanged();
            }
        }

        public List<ProfileSubAttribute> RelationshipStatusAttributs
        {
            get { return _relationshipStatusAttributs; }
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
            get { return _lookingForAttributs; }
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
            get { return _ethnicityAttributs; }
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
            get { return _bodyTypeAttributs; }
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
            get { return _genderAttributs; }
            set
            {
                if (_genderAttributs == value)
                    return;

                _genderAttributs = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike most setters here, raises PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public MivoVanPickerModel SelectedMaxHeight
        {
            get { return _selectedMaxHeight; }
            set
            {
                _selectedMaxHeight = value;
                OnPropertyChanged();
            }
        }

        public MivoVanPickerModel SelectedMinHeight
        {
            get { return _selectedMinHeight; }
            set
            {
                _selectedMinHeight = value;
                OnPropertyChanged();
            }
        }

        public RangeValue AgeRange
        {
            get { return _ageRange; }
            set
            {
                if (value == _ageRange)
                    return;

                _ageRange = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Slider bounds follow the unit setting: the kilogram bounds apply when metric and the
        /// pound bounds otherwise, matching the unit of WeightRange.
        /// </summary>
        public int WeightRangeMin
        {
            get { return Settings.IsMetricUnits ? 34 : 80; }
        }

        public int WeightRangeMax
        {
            get { return Settings.IsMetricUnits ? 230 : 500; }
        }

        public RangeValue WeightRange
        {
            get { return _weightRange; }
            set
            {
                if (value == _weightRange)
                    return;

                _weightRange = value;
                OnPropertyChanged();
            }
        }

        public ProfileSubAttribute Sexuality
        {
            get
            {
                return _sexuality;
            }
            set
            {
                if (value == _sexuality)
                    return;

                _sexuality = value;
                OnPropertyChanged();
            }
        }

        public ProfileSubAttribute RelationshipStatus
        {
            get
            {
                return _relationship;
            }
            set
            {
                if (value == _relationship)
                    return;

                _relationship = value;
                OnPropertyChanged();
            }
        }

        public ProfileSubAttribute LookingFor
        {
            get
            {
                return _lookingFor;
            }
            set
            {
                if (value == _lookingFor)
                    return;

                _lookingFor = value;
                OnPropertyChanged();
            }
        }

        public ProfileSubAttribute Ethnicity
        {
            get
            {
                return _ethnicity;
            }
            set
            {
                if (value == _ethnicity)
                    return;

                _ethnicity = value;
                OnPropertyChanged();
            }
        }

        public ProfileSubAttribute BodyType
        {
            get
            {
                return _bodyType;
            }
            set
            {
                if (value == _bodyType)
                    return;

                _bodyType = value;
                OnPropertyChanged();
            }
        }

        public ProfileSubAttribute Gender
        {
            get
            {
                return _gender;
            }
            set
            {
                if (value == _gender) 
                    return;

                _gender = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises no change notification, so a view sees the list only if it reads it after
        /// LoadWightHeight has run.
        /// </summary>
        public List<MivoVanPickerModel> HeightItems { get; set; }

        public bool NewUsers
        {
            get
            {
                return _newUsers;
            }
            set
            {
                if (value == _newUsers)
                    return;

                _newUsers = value;
                OnPropertyChanged();
            }
        }

        public bool Favorites
        {
            get
            {
                return _favorites;
            }
            set
            {
                if (value == _favorites) 
                    return;

                _favorites = value;
                OnPropertyChanged();
            }
        }

        public bool Online
        {
            get { return _online;}
            set
            {
                if (value == _online) 
                    return;

                _online = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// The expression body builds a new Command on each read of the property.
        /// </summary>
        public ICommand ApplyCommand => new Command(ExecApply);

        /// <summary>
        /// Starts from a fresh model each time, so any selection that is null or false stays unset
        /// rather than keeping an earlier value.
        /// </summary>
        private void ExecApply()
        {
            CommandInvokedLog(nameof(FilterViewModel), nameof(ApplyCommand));

            var filters = new UsersFilterModel();

            if (AgeRange != null)
            {
                filters.AgeRange = new FilterValueRange<int>
                {
                    Value1 = AgeRange.LowerValue,
                    Value2 = AgeRange.UpperValue
                };
            }

            if (BodyType != null)
            {
                filters.BodyType = new FilterValueSingle<int>() { Value = BodyType.Id};
            }
            if (Ethnicity != null)
            {
                filters.Ethnicity = new FilterValueSingle<int>() { Value = Ethnicity.Id };
            }
            if (Gender != null)
            {
                filters.Gender = new FilterValueSingle<int>() { Value = Gender.Id };
            }
            if (LookingFor != null)
            {
                filters.LookingFor = new FilterValueSingle<int>() { Value = LookingFor.Id };
            }
            if (RelationshipStatus != null)
            {
                filters.RelationshipStatus = new FilterValueSingle<int>() { Value = RelationshipStatus.Id };
            }
            if (SelectedMaxHeight != null)
            {
                // Heights are stored in inches, so a metric selection in centimetres is converted
                // first; imperial values pass through unchanged.
                filters.MaxHeight = new FilterValueSingle<decimal>() { Value = Settings.IsMetricUnits ? MesurmentConveters.CmToInch(SelectedMaxHeight.Value) : SelectedMaxHeight.Value };
            }
            if (SelectedMinHeight != null)
            {
                filters.MinHeight = new FilterValueSingle<decimal>() { Value = Settings.IsMetricUnits ? MesurmentConveters.CmToInch(SelectedMinHeight.Value) : SelectedMinHeight.Value };
            }
            if (Sexuality != null)
            {
                filters.Sexuality = new FilterValueSingle<int>() { Value = Sexuality.Id };
            }
            if(WeightRange != null )
            {
                // Weights are stored in pounds; in metric mode both ends are converted from
                // kilograms.
                filters.WeightRange = new FilterValueRange<decimal>
                {
                    Value1 = Settings.IsMetricUnits ? MesurmentConveters.KgToLbs(WeightRange.LowerValue) : WeightRange.LowerValue,
                    Value2 = Settings.IsMetricUnits ? MesurmentConveters.KgToLbs(WeightRange.UpperValue) : WeightRange.UpperValue
                };
            }
            if(Online)
            {
                filters.Online = new FilterValueSingle<bool>() { Value = true };
            }
            if(NewUsers)
            {
                filters.NewUser = new FilterValueSingle<bool>() { Value = true };
            }
            if(Favorites)
            {
                filters.Favorites = new FilterValueSingle<bool>() { Value = true };
            }

            var app = Xamarin.Forms.Application.Current as App;
            // app.Filters is assigned before the messages go out, so a FiltersUpdatedMessage
            // handler that reads it sees the new model.
            app.Filters = filters;

            MessagingCenter.Send<BaseViewModel>(this, "FiltersUpdatedMessage");
            // Asks for the filter page to be closed once the update has been announced.
            MessagingCenter.Send<BaseViewModel>(this, "NavigationPopMessage");
        }

        public ICommand ClearCommand => new Command(ExecClear);

        private void ExecClear()
        {
            CommandInvokedLog(nameof(FilterViewModel), nameof(ClearCommand));

            // Each setter raises PropertyChanged only when the value changes, so the view's
            // controls reset too.
            NewUsers = false;
            Favorites = false;
            Online = false;
            AgeRange = null;
            WeightRange = null;
            Sexuality = null;
            RelationshipStatus = null;
            LookingFor = null;
            Ethnicity = null;
            BodyType = null;
            Gender = null;
            SelectedMinHeight = null;
            SelectedMaxHeight = null;
            Online = false;
            NewUsers = false;
            Favorites = false;
            // With everything cleared, Apply stores a model with no fields set (not null) on
            // app.Filters and closes the page.
            ExecApply();
        }

        public ICommand ShowSubscribeToGoldCommand => new Command(ShowGoldUpgradePage);

        private async void ShowGoldUpgradePage()
        {
            CommandInvokedLog(nameof(FilterViewModel), nameof(ShowSubscribeToGoldCommand));

            // Ignores the tap while a navigation is already running or when the user already has
            // gold.
            if (IsBusy || IsUserGold)
                return;

            IsBusy = true;

            var goldUpgradePage = new GoldMembershipPage
            {
                BackgroundColor = Color.Transparent
            };
            await NavigateAsync(true, goldUpgradePage);

            IsBusy = false;

        }

        #endregion

        /// <summary>
        /// Runs inside ShowBussyIndicatorAsync and is not awaited by the constructor, so the option
        /// lists and the restored selections arrive after construction.
        /// </summary>
        protected void LoadFilterAttributes()
        {
            ShowBussyIndicatorAsync(async () =>
            {
                LoadWightHeight();

                var service = new ProfileService();

                var response = await service.GetOptions();

                if (response.IsSuccess)
                {
                    GenderAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.Gender);
                    BodyTypeAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.BodyType);
                    EthnicityAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.Ethnicity);
                    LookingForAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.LookingFor);
                    SexualityAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.Sexuality);
                    RelationshipStatusAttributs = response.GetSubAttributes(Models.Api.Profile.Attribute.RelationshipStatus);

                    // Restoring must follow the list assignments because each selection is found
                    // by searching these lists; on failure nothing is restored and every selection
                    // stays null.
                    LoadStoredFilters();
                }
                else
                {
                    await ShowErrorMessageDialog(response.GetMessage());
                }
            });
        }

        private void LoadStoredFilters()
        {
            var app = Xamarin.Forms.Application.Current as App;
            var filters = app?.Filters;
            // Nothing is restored when there is no App or no saved filters, so the selections keep
            // their defaults.
            if (filters == null)
                return;

            MethodEnteringLog(nameof(FilterViewModel), nameof(LoadStoredFilters));


            // Comparing an int with a null int? is false, so a missing filter field matches
            // nothing and Find returns null; for example a saved BodyType value of 3 selects the
            // item whose Id is 3, or null if no such item exists.
            BodyType = BodyTypeAttributs.Find(x => x.Id == filters.BodyType?.Value);
            Ethnicity = EthnicityAttributs.Find(x => x.Id == filters.Ethnicity?.Value);
            // A missing flag reads as false.
            Favorites = filters.Favorites?.Value ?? false;
            Gender = GenderAttributs.Find(x => x.Id == filters.Gender?.Value);
            LookingFor = LookingForAttributs.Find(x => x.Id == filters.LookingFor?.Value);
            NewUsers = filters.NewUser?.Value ?? false;
            Online = filters.Online?.Value ?? false;
            RelationshipStatus = RelationshipStatusAttributs.Find(x => x.Id == filters.RelationshipStatus?.Value); 
            Sexuality = SexualityAttributs.Find(x => x.Id == filters.Sexuality?.Value);

            if (filters.AgeRange != null)
            {
                AgeRange = new RangeValue()
                {
                    LowerValue = filters.AgeRange.Value1,
                    UpperValue = filters.AgeRange.Value2
                };
            }
            if (filters.WeightRange != null)
            {
                // Reverses the pound conversion done in ExecApply; in imperial mode the cast to
                // int drops the fraction, so 150.7 becomes 150.
                WeightRange = new RangeValue()
                {
                    LowerValue = Settings.IsMetricUnits ? MesurmentConveters.LbsToKg(filters.WeightRange.Value1) : (int)filters.WeightRange.Value1,
                    UpperValue = Settings.IsMetricUnits ? MesurmentConveters.LbsToKg(filters.WeightRange.Value2) : (int)filters.WeightRange.Value2
                };
            }
           if(filters.MinHeight != null)
            {
                var min = Settings.IsMetricUnits ? MesurmentConveters.InchToCm(filters.MinHeight.Value) : (int)filters.MinHeight.Value; 
                // Needs an exact match with an item's Value: a saved 70 inches in imperial mode
                // selects the item with Value 70, while a converted value that matches no item
                // leaves the selection null.
                SelectedMinHeight = HeightItems.Find(x => x.Value == min);
            }
            if (filters.MaxHeight != null)
            {
                var max = Settings.IsMetricUnits ? MesurmentConveters.InchToCm(filters.MaxHeight.Value) : (int)filters.MaxHeight.Value; 
                SelectedMaxHeight = HeightItems.Find(x => x.Value == max);
            }

        }


        private void LoadWightHeight()
        {
            // The values in this list are the ones ExecApply converts from centimetres in metric
            // mode, and that LoadStoredFilters matches converted values against.
            HeightItems = MesurmentConveters.GetHeightList();
        }

    }
}
