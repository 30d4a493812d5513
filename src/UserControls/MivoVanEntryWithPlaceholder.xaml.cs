/*
 * Shows a text entry whose placeholder label floats above the field while it has focus or holds
 * text, and drops back over the field when it is empty and unfocused. The Text bindable property
 * is bound two-way to the inner Entry, so typing and outside assignment both reach
 * OnTextPropertyChanged, which raises the label. Focus events call ModePlaceholderUp and
 * ModePlaceholderDown, which animate the label's bounds and toggle RightImage. IsInvalid turns the
 * label red and later restores its earlier colour.
 */
using Xamarin.Forms;

namespace MivoVan.UserControls
{
    public partial class MivoVanEntryWithPlaceholder : AbsoluteLayout
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create("Text", typeof(string), typeof(MivoVanEntryWithPlaceholder), string.Empty,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTextPropertyChanged);
        public static readonly BindableProperty IsInvalidProperty =
            BindableProperty.Create("IsInvalid", typeof(bool), typeof(MivoVanEntryWithPlaceholder), false,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnIsInvalidPropertyChanged);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(MivoVanEntryWithPlaceholder), Color.White,
                defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTextColorPropertyChanged);


        private bool _isPassword = false;

        private static double _lblTopBound = 0;
        private string _placeholderText = string.Empty;
        private const double Tolerance = 0.01f;
        /// <summary>
        /// Static, so the colour saved by one instance's IsInvalid change is shared by every
        /// instance.
        /// </summary>
        private static Color _defaultTextLabelColor;

        public MivoVanEntryWithPlaceholder()
        {
            InitializeComponent();
            // With this control as the binding context, the Entry's Text follows the Text property
            // both ways, so typing also raises OnTextPropertyChanged.
            Input.BindingContext = this;
            Input.SetBinding(Entry.TextProperty, "Text", BindingMode.TwoWay);
        }
        public static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {

            var control = bindable as MivoVanEntryWithPlaceholder;

            if (control == null)
            {
                return;
            }
            control.Input.Text = newValue == null ? string.Empty : newValue.ToString();
            // Only non-empty text raises the label. Focus is taken only when an old value existed,
            // so a null old value lifts the label without focusing.
            if(!string.IsNullOrEmpty((string) newValue)) control.ModePlaceholderUp(oldValue != null);
        }

        private static readonly Color InvalidTextColor = Color.Red;
        private static void OnIsInvalidPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var label = ((MivoVanEntryWithPlaceholder) bindable).LblPlaceholder;
            // Saves the label's colour unless it is already red. For a white label, IsInvalid true
            // saves white and paints it red; false then finds red, keeps white and restores it.
            _defaultTextLabelColor = label.TextColor == InvalidTextColor ? _defaultTextLabelColor : label.TextColor;
            ((MivoVanEntryWithPlaceholder) bindable).LblPlaceholder.TextColor = (bool) newvalue
                ? InvalidTextColor
                : _defaultTextLabelColor;
        }

        private static void OnTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is MivoVanEntryWithPlaceholder control)) return;
            // A boxed Color unboxes to Color?; any other value gives null and leaves the Entry's
            // colour unchanged.
            var color = newValue as Color?;
            if (color != null)
                control.Input.TextColor = color.Value;
        }

        public string PlaceholderText
        {
            get => _placeholderText;
            set
            {
                _placeholderText = value;
                LblPlaceholder.Text = value;
            }
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public bool IsPassword
        {
            get => _isPassword;
            set
            {
                _isPassword = value;
                Input.IsPassword = value;
            }
        }

        public Keyboard Keyboard
        {
            set => Input.Keyboard = value;
        }

        public bool IsInvalid
        {
            get => (bool) GetValue(IsInvalidProperty);
            set => SetValue(IsInvalidProperty, value);
        }

        private void Input_Unfocused(object sender, FocusEventArgs e)
        {
            // The label drops back only when nothing was typed; otherwise it stays above the text.
            if (string.IsNullOrEmpty(Input.Text)) ModePlaceholderDown();
        }

        private void ModePlaceholderDown()
        {
            var bounds = LblPlaceholder.Bounds;
            // Puts the label 12 units below the Entry's top, over the empty field, animated over
            // 100 ms.
            bounds.Top = Input.Bounds.Top + 12;
            LblPlaceholder.LayoutTo(bounds, 100, Easing.SinInOut);
            RightImage.IsVisible = true;
        }

        private void ModePlaceholderUp(bool focus)
        {
            
            var bounds = LblPlaceholder.Bounds;
            bounds.Top = _lblTopBound;
            LblPlaceholder.LayoutTo(bounds, 100, Easing.SinInOut);
            RightImage.IsVisible = false;
            if (focus) Input.Focus(); 
        }

        private void Input_Focused(object sender, FocusEventArgs e)
        {
            ModePlaceholderUp(true);
        }

        private void Placeholder_Focused(object sender, System.EventArgs e)
        {
            // If the label is not at its raised position, focus moves to the Entry after the
            // current event finishes, and Input_Focused then raises the label.
            if (LblPlaceholder.Bounds.Top != _lblTopBound)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    LblPlaceholder.Unfocus();
                    Input.Focus();
                });
            }
            else if (string.IsNullOrEmpty(Input.Text))
            {
                ModePlaceholderDown();
            }
        }

    }
}
