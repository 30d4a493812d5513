/*
 * Shows a nullable date as text in Input, with a placeholder label that floats above it and a
 * DatePicker that does the choosing. Focus on Input, focus on the placeholder, and taps on an
 * empty control are all passed on to DatePicker, whose DateSelected handler writes the bindable
 * Date. The Date change callback fills Input and moves the label up or down. IsInvalid turns the
 * label red, and TextColor is forwarded to Input.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    public partial class MivoVanDatPickerWithPlaceholder : AbsoluteLayout
    {
        #region Constantes
        #endregion
        #region Variables
        /// <summary>
        /// Distance in layout units between the top of Input and the lowered position of the label.
        /// </summary>
        private const int PlaceholderTopOffset = 12;

        private string _placeholderText = string.Empty;
        /// <summary>
        /// Label color to restore when IsInvalid turns off. Because it is static, every instance
        /// shares one value.
        /// </summary>
        private static Color _defaultTextLabelColor;
        /// <summary>
        /// Two-way, so picked dates flow back to the bound source; null means no date.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime?), typeof(MivoVanDatPickerWithPlaceholder), null, BindingMode.TwoWay, propertyChanged: OnDatePropertyChanged);
        public static readonly BindableProperty IsInvalidProperty = BindableProperty.Create("IsInvalid", typeof(bool), typeof(MivoVanDatPickerWithPlaceholder), false, BindingMode.TwoWay, propertyChanged: OnIsInvalidPropertyChanged);
        private static readonly Color InvalidTextColor = Color.Red;
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(MivoVanDatPickerWithPlaceholder), Color.White, BindingMode.TwoWay, propertyChanged: OnTextColorPropertyChanged);

        /// <summary>
        /// Top edge used for the raised label; it holds 0.
        /// </summary>
        private static double _lblTopBound = 0;
        #endregion
        #region Constructor
        public MivoVanDatPickerWithPlaceholder()
        {
            InitializeComponent();
        }
        #endregion
        #region Propiedades
        private static void OnTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MivoVanDatPickerWithPlaceholder control && newValue is Color color)
            {
                control.Input.TextColor = color;
            }
        }

        public static void OnDatePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is MivoVanDatPickerWithPlaceholder control)) return;
            // On null, the text is cleared and the label is lowered, which hides the reset button
            // and shows the right image.
            if (newValue == null)
            {
                control.Input.Text = string.Empty;
                control.PlaceholderDown();
                return;
            }

            // Uses the current culture's short date pattern.
            control.Input.Text = ((DateTime)newValue).ToShortDateString();
            control.PlaceholderUp();
        }

        private static void OnIsInvalidPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var textColor = ((MivoVanDatPickerWithPlaceholder)bindable).LblPlaceholder.TextColor;
            // Keeps the label's current color unless it is already red, so a white label that
            // turns invalid and then valid goes white, red, white.
            _defaultTextLabelColor = textColor != InvalidTextColor ? textColor : _defaultTextLabelColor;
            ((MivoVanDatPickerWithPlaceholder)bindable).LblPlaceholder.TextColor = ((bool)newvalue ? InvalidTextColor : _defaultTextLabelColor);
        }

        /// <summary>
        /// This is a plain property, not a bindable one; the setter copies the text straight into
        /// the label.
        /// </summary>
        public string PlaceholderText
        {
            get => _placeholderText;
            set { _placeholderText = value; LblPlaceholder.Text = value; }
        }
        public DateTime? Date
        {
            get => (DateTime?)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }
        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public bool IsInvalid
        {
            get => (bool)GetValue(IsInvalidProperty);
            set => SetValue(IsInvalidProperty, value);
        }
        #endregion
        #region Metodos
        /// <summary>
        /// Input never keeps focus. The switch is queued on the main thread rather than done inside
        /// the focus event.
        /// </summary>
        void Input_Focused(object sender, FocusEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Input.Unfocus();
                DatePicker.Focus();
            });
        }

        /// <summary>
        /// Animates over 100 ms; if Input's top is at 20, the label's top moves to 32.
        /// </summary>
        void PlaceholderDown()
        {
            var bounds = LblPlaceholder.Bounds;
            bounds.Top = Input.Bounds.Top + PlaceholderTopOffset;
            LblPlaceholder.LayoutTo(bounds, 100U, Easing.SinInOut);
            BtnReset.IsVisible = false;
            RightImage.IsVisible = true;
        }

        /// <summary>
        /// Shows the reset button, so a later tap clears the date.
        /// </summary>
        void PlaceholderUp()
        {
            var bounds = LblPlaceholder.Bounds;
            bounds.Top = _lblTopBound;
            LblPlaceholder.LayoutTo(bounds, 100U, Easing.SinInOut);
            BtnReset.IsVisible = true;
            RightImage.IsVisible = false;
        }

        void DatePicker_Unfocused(object sender, FocusEventArgs e)
        {
            Input.Unfocus();
        }

        void DatePicker_DateSelected(object sender, DateChangedEventArgs e)
        {
            // Uses SetValue so that the change callback runs and the two-way binding sees the new
            // date.
            SetValue(DateProperty, DatePicker.Date);
        }
        #endregion
        #region Eventos
        void Handle_Tapped(object sender, EventArgs e)
        {
            // The same tap opens the picker when no date is set and clears the date when one is.
            if (!Date.HasValue)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DatePicker.Focus();
                });
                return;
            }
            SetValue(DateProperty, null);
        }

        void Placeholder_Focused(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DatePicker.Focus();
            });
        }
        #endregion
    }
}
