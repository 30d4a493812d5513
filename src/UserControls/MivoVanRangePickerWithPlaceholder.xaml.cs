/*
 * Implements a range picker that shows a floating placeholder label over a text input and writes
 * the chosen range as "lower - upper". Tapping, or focusing the input or the placeholder, pushes a
 * RangeModalDialog popup seeded with the current bounds. When the popup disappears, its Changed
 * and Clear flags decide whether Range is cleared or replaced. Each change to Range goes through
 * the bindable-property callback, which moves the label and rewrites the input text. So code paths
 * that assign Range also get the label animation and text update.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MivoVan.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanRangePickerWithPlaceholder : AbsoluteLayout
    {
        public static readonly BindableProperty RangeProperty = BindableProperty.Create("Range", typeof(RangeValue), typeof(MivoVanRangePickerWithPlaceholder), null, BindingMode.TwoWay, null, OnRangePropertyChanged, null, null);

        /// <summary>
        /// Runs for every Range change, whether from a binding or from this control. For example,
        /// LowerValue 2 and UpperValue 8 give the text "2 - 8", while null empties the text and
        /// lowers the label.
        /// </summary>
        private static void OnRangePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var picker = bindable as MivoVanRangePickerWithPlaceholder;
            if (picker == null) return;

            if (newValue == null)
            {
                picker.ModePlaceholderDown();
                picker.Input.Text = string.Empty;
            }
            else
            {
                picker.ModePlaceholderUp();
                var range = (RangeValue) newValue;
                picker.Input.Text = $"{range.LowerValue} - {range.UpperValue}";
            }
        }

        public RangeValue Range
        {
            get { return (RangeValue) GetValue(RangeProperty); }
            set
            {
                SetValue(RangeProperty, value);
            }
        }

        /// <summary>
        /// Placeholder is a plain property, not bindable. It keeps its value in this field and
        /// copies it straight to the label.
        /// </summary>
        string _placeholder;

        public string Placeholder
        {
            get { return _placeholder; }
            set
            {
                _placeholder = value;

                LblPlaceholder.Text = value;
            }
        }

        /// <summary>
        /// Defaults of 0 and 10 are passed to the dialog as its limits until they are set.
        /// </summary>
        public static readonly BindableProperty MaximumValueProperty = BindableProperty.Create(nameof(MaximumValue), typeof(int),
            typeof(MivoVanRangePickerWithPlaceholder), 10, BindingMode.TwoWay);

        public static readonly BindableProperty MinimumValueProperty = BindableProperty.Create(nameof(MinimumValue), typeof(int),
            typeof(MivoVanRangePickerWithPlaceholder), 0, BindingMode.TwoWay);

        public int MaximumValue
        {
            get { return (int) GetValue(MaximumValueProperty); }
            set
            {
                SetValue(MaximumValueProperty, value);
            }
        }

        public int MinimumValue
        {
            get { return (int) GetValue(MinimumValueProperty); }
            set
            {
                SetValue(MinimumValueProperty, value);
            }
        }

        /// <summary>
        /// Forwards to the input's colour and stores nothing of its own.
        /// </summary>
        public new Color TextColor
        {
            get { return Input.TextColor; }
            set { Input.TextColor = value; }
        }

        async void Input_Focused(object sender, EventArgs e)
        {
            await ShowModal();
        }

        /// <summary>
        /// Acts as a toggle: an empty picker opens the dialog, and a filled one is cleared without
        /// opening it.
        /// </summary>
        async void Handle_Tapped(object sender, EventArgs e)
        {
            if (Range == null)
            {
                await ShowModal();
            }
            else
            {
                Range = null;
                ModePlaceholderDown();
            }
        }

        async void Placeholder_Focused(object sender, EventArgs e)
        {
            await ShowModal();
        }

        async Task ShowModal()
        {
            // The overload with a current range passes UpperValue before LowerValue.
            RangeModalDialog detailPage = Range == null ? new RangeModalDialog(Placeholder, MaximumValue, MinimumValue) : new RangeModalDialog(Placeholder, MaximumValue, MinimumValue, Range.UpperValue, Range.LowerValue);

            detailPage.Disappearing += DetailPage_Disappearing;

            await PopupNavigation.PushAsync(detailPage);
        }

        void DetailPage_Disappearing(object sender, EventArgs e)
        {
            var detailPage = (RangeModalDialog) sender;
            // Unhooking here stops the dismissed dialog from holding a reference back to this
            // control.
            detailPage.Disappearing -= DetailPage_Disappearing;

            // Closing the dialog without Changed leaves Range exactly as it was.
            if (detailPage.Changed)
            {
                if (detailPage.Clear)
                {
                    ModePlaceholderDown();
                    Range = null;
                }
                else
                {
                    ModePlaceholderUp();

                    Range = new RangeValue()
                    {
                        LowerValue = detailPage.LowerValue,
                        UpperValue = detailPage.UpperValue
                    };
                }
            }
        }

        /// <summary>
        /// Animates the label over 100 ms to 12 units below the background image's top. It also
        /// swaps the reset button for the right-hand image.
        /// </summary>
        void ModePlaceholderDown()
        {
            var bounds = LblPlaceholder.Bounds;
            bounds.Top = BackgroundImage.Bounds.Top + 12;

            LblPlaceholder.LayoutTo(bounds, 100, Easing.SinInOut);

            BtnReset.IsVisible = false;
            RightImage.IsVisible = true;
        }

        /// <summary>
        /// Animates the label to the top edge. The right-hand image gives way to the reset button.
        /// </summary>
        void ModePlaceholderUp()
        {
            var bounds = LblPlaceholder.Bounds;
            bounds.Top = 0;

            LblPlaceholder.LayoutTo(bounds, 100, Easing.SinInOut);

            RightImage.IsVisible = false;
            BtnReset.IsVisible = true;
            RightImage.IsVisible = false;
        }

        public MivoVanRangePickerWithPlaceholder()
        {
            InitializeComponent();
        }
    }
}
