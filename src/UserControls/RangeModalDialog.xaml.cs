/*
 * Popup page where the user picks a lower and upper bound on a range slider and reports the choice
 * through flags and properties. The constructors set the slider bounds and starting thumbs. The
 * two thumb events keep a "lower - upper" label current. Each of three button handlers sets
 * Changed and Clear, then pops the page. After Accept the caller reads UpperValue and LowerValue.
 */
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RangeModalDialog : PopupPage
    {
        /// <summary>
        /// These backing fields are written only through the UpperValue and LowerValue setters, so
        /// they stay 0 until Accept runs.
        /// </summary>
        public int _upperValue;
        public int _lowerValue;
        public int _maximumValue;
        public int _minimumValue;

        public bool Changed { get; set; }
        public bool Clear { get; set; }

        public RangeModalDialog(string title, int maximumValue, int minimumValue)
        {
            InitializeComponent();
            App.NLogLogger.Info($"Initializing: {nameof(RangeModalDialog)} => Title: {title}, Max: {maximumValue}, Min: {minimumValue}");
            Slider.MaximumValue = maximumValue;
            Slider.MinimumValue = minimumValue;
            // Thumbs start at the bounds, so the whole range is selected; max 100, min 0 shows "0
            // - 100".
            Slider.UpperValue = maximumValue;
            Slider.LowerValue = minimumValue;
            Title.Text = title;
            SliderText.Text = $"{Slider.LowerValue} - {Slider.UpperValue}";
        }

        public RangeModalDialog(string title, int maximumValue, int minimumValue, int upperValue, int lowerValue)
        {
            InitializeComponent();
            App.NLogLogger.Info($"Initializing: {nameof(RangeModalDialog)} => Title: {title}, Max: {maximumValue}, Min: {minimumValue}, upper: {upperValue}, lower: {lowerValue}");
            Slider.MaximumValue = maximumValue;
            Slider.MinimumValue = minimumValue;
            // The thumbs are placed directly on the slider here, so the UpperValue and LowerValue
            // properties still read 0 until Accept.
            Slider.UpperValue = upperValue;
            Slider.LowerValue = lowerValue;
            Title.Text = title;
            SliderText.Text = $"{Slider.LowerValue} - {Slider.UpperValue}";
        }

        public int UpperValue
        {
            get
            {
                return _upperValue;
            }

            set
            {
                _upperValue = value;
                // The setter also moves the thumb, keeping the field and the control in step.
                Slider.UpperValue = value;
            }
        }

        public int LowerValue
        {
            get
            {
                return _lowerValue;
            }

            set
            {
                _lowerValue = value;
                Slider.LowerValue = value;
            }
        }

        void RangeSlider_LowerValueChanged(object sender, EventArgs e)
        {
            RangeSlider_ValueChanged();
        }

        void RangeSlider_UpperValueChanged(object sender, EventArgs e)
        {
            RangeSlider_ValueChanged();
        }

        /// <summary>
        /// Both thumb events share this handler, so the label is rebuilt from both current thumbs
        /// whichever one moved.
        /// </summary>
        void RangeSlider_ValueChanged()
        {
            SliderText.Text = $"{Slider.LowerValue} - {Slider.UpperValue}";
        }

        void Accept_Clicked(object sender, EventArgs e)
        {
            Changed = true;
            Clear = false;
            // If the slider reports a fractional value, it is rounded to the nearest integer; 12.6
            // becomes 13.
            UpperValue = Convert.ToInt32(Slider.UpperValue);
            LowerValue = Convert.ToInt32(Slider.LowerValue);
            PopupNavigation.PopAsync();
        }

        void Clear_Clicked(object sender, EventArgs e)
        {
            Changed = true;
            // Clear also reports Changed, but the value properties are left as they were, so the
            // caller must check Clear first.
            Clear = true;
            PopupNavigation.PopAsync();
        }

        void Cancel_Clicked(object sender, EventArgs e)
        {
            // Changed false tells the caller to ignore the slider entirely.
            Changed = false;
            Clear = false;
            PopupNavigation.PopAsync();
        }
    }
}
