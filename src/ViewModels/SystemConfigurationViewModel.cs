/*
 * Lets the user choose metric or imperial units. The two picker items are built once. Each
 * appearance selects the item that matches Settings.IsMetricUnits. Save checks that an item is
 * chosen, writes the setting from that item's Value, and closes the page with a pop message.
 */
using MivoVan.Models;
using MivoVan.Services;
using MivoVan.Helpers;
using System.Collections.Generic;
using Plugin.FirebasePushNotification;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.Views;

namespace MivoVan.ViewModels
{
    public class SystemConfigurationViewModel : BaseViewModel
    {
        /// <summary>
        /// At save, only Value counts (1 is metric, 0 is imperial), so any item with Value 1 is
        /// treated as metric.
        /// </summary>
        private readonly MivoVanPickerModel _metrics = new MivoVanPickerModel { Name = "Metric (M, km, Cm, kg)", Value = 1 };
        private readonly MivoVanPickerModel _imperial = new MivoVanPickerModel { Name = "Imperial U.S (Feet, Miles, inch, lbs)", Value = 0 };

        public SystemConfigurationViewModel()
        {
            LoadUi();
        }

        /// <summary>
        /// Each appearance selects the stored setting again, so an unsaved choice from an earlier
        /// visit is dropped.
        /// </summary>
        public override void OnAppearing()
        {
            MethodEnteringLog(nameof(SystemConfigurationViewModel), nameof(OnAppearing));

            Units = Settings.IsMetricUnits ? _metrics : _imperial;
        }


        private MivoVanPickerModel _selectedUnits;
        public List<MivoVanPickerModel> UnitsItems { get; set; }

        public MivoVanPickerModel Units
        {
            get => _selectedUnits;
            set
            {
                _selectedUnits = value;
                OnPropertyChanged();
            }
        }


        private bool _unitsIsInvalid;

        public bool UnitsIsInvalid
        {
            get => _unitsIsInvalid;
            set
            {
                if (value == _unitsIsInvalid) return;
                _unitsIsInvalid = value;
                OnPropertyChanged();
            }
        }

        private void LoadUi()
        {
            // Imperial comes first in the picker.
            UnitsItems = new List<MivoVanPickerModel>(2)
            {
                _imperial,
                _metrics
            };
        }

        /// <summary>
        /// Sets UnitsIsInvalid as a side effect so the bound view can mark the field, and returns
        /// the same value.
        /// </summary>
        private bool IsDataInvalid()
        {
            UnitsIsInvalid = Units == null;

            return UnitsIsInvalid;
        }

        public ICommand SaveCommand => new Command(async () =>
        {
            await ExecSave();
        });

        private async Task ExecSave()
        {
            CommandInvokedLog(nameof(SystemConfigurationViewModel), nameof(SaveCommand));

            if (IsDataInvalid())
            {
                await ShowErrorMessageDialog("Please select units to use!");
                return;
            }

            // Writes the setting as metric only when the chosen Value equals 1.
            Settings.IsMetricUnits = Units.Value == _metrics.Value;

            MessagingCenter.Send<BaseViewModel>(this, "NavigationPopMessage");
        }
    }
}
