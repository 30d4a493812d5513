/*
 * A Xamarin.Forms picker whose placeholder label floats above the field once an item is chosen.
 * Every change to SelectedItem raises the property-changed callback, which slides the label up and
 * shows a reset button, or slides it down and shows the right-hand image when the selection
 * becomes null. The reset button clears the selection through that same path. IsInvalid turns the
 * label red, and TextColor is passed on to the inner DropDown.
 */
using System;
using System.Collections;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanPickerWithPlaceholer : AbsoluteLayout
    {
        /// <summary>
        /// Besides painting invalid labels, this value is compared with the label's current colour
        /// to decide whether that colour should be remembered as the default.
        /// </summary>
        private static readonly Color InvalidTextColor = Color.Red;

        /// <summary>
        /// Only stored here; no change callback reacts to a new list.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource",
            typeof(IList),
            typeof(MivoVanPickerWithPlaceholer),
            null,
            BindingMode.TwoWay
        );

        /// <summary>
        /// Any non-null value counts as a selection and raises the label; only null lowers it.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(
            "SelectedItem",
            typeof(object),
            typeof(MivoVanPickerWithPlaceholer),
            null,
            BindingMode.TwoWay,
            propertyChanged: SelectedItemPropertyChanged
        );

        public static readonly BindableProperty IsInvalidProperty = BindableProperty.Create(
            "IsInvalid",
            typeof(bool),
            typeof(MivoVanPickerWithPlaceholer),
            false,
            BindingMode.TwoWay,
            propertyChanged: OnIsInvalidPropertyChanged
        );

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            "TextColor",
            typeof(Color),
            typeof(MivoVanPickerWithPlaceholer),
            Color.White,
            BindingMode.TwoWay,
            propertyChanged: OnTextColorPropertyChanged
        );

        /// <summary>
        /// Until IsInvalid first changes, this still holds default(Color), because only that
        /// callback assigns it.
        /// </summary>
        private Color _defaultTextLabelColor;
        /// <summary>
        /// These are TranslationY targets: -40 lifts the label above the picker and 0 rests it in
        /// place.
        /// </summary>
        private const int PlaceholderTop = -40;
        private const int PlaceholderBottom = 0;

        public MivoVanPickerWithPlaceholer()
        {
            InitializeComponent();

            // The control itself becomes the binding context, so bindings declared on DropDown
            // resolve against this control's properties.
            DropDown.BindingContext = this;
        }

        public IList ItemsSource
        {
            get => (IList)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public bool IsInvalid
        {
            get => (bool)GetValue(IsInvalidProperty);
            set => SetValue(IsInvalidProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        private static void SelectedItemPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MivoVanPickerWithPlaceholer picker)
            {
                if (newValue == null)
                {
                    picker.MoveLabelDown();
                    return;
                }

                picker.MoveLabelUp();
            }
        }

        private static void OnIsInvalidPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MivoVanPickerWithPlaceholer picker && newValue is bool isInvalid)
            {
                var color = picker.LblPlaceholder.TextColor;
                // Each picker remembers its own colour. It only updates while the label is not red,
                // so clearing IsInvalid restores the colour the label had before it turned red.
                picker._defaultTextLabelColor = color != InvalidTextColor ? color : picker._defaultTextLabelColor;

                // Worked case: the label is white and IsInvalid becomes true, so white is stored
                // and the label turns red. When IsInvalid becomes false, the current colour is
                // red, so white is kept and restored.
                picker.LblPlaceholder.TextColor = isInvalid ? InvalidTextColor : picker._defaultTextLabelColor;
            }
        }

        private static void OnTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MivoVanPickerWithPlaceholer entry && newValue is Color color)
            {
                // Only the dropdown text changes; the placeholder label keeps its own colour.
                entry.DropDown.TextColor = color;
            }
        }

        public string PlaceholderText
        {
            // This is a plain property that reads and writes the label directly, so it cannot be
            // the target of a binding.
            get => LblPlaceholder.Text;
            set => LblPlaceholder.Text = value;
        }

        private async void MoveLabelUp()
        {
            BtnReset.IsVisible = true;
            RightImage.IsVisible = false;

            // The visibility toggles above run on every call, but the animation is skipped when
            // the label already sits at its target.
            if(LblPlaceholder.TranslationY == PlaceholderTop)
            {
                return;
            }

            // Keeps the label's horizontal offset and animates only vertically, over 100 ms.
            await LblPlaceholder.TranslateTo(LblPlaceholder.TranslationX, PlaceholderTop, 100, Easing.SinInOut);
        }

        private async void MoveLabelDown()
        {
            BtnReset.IsVisible = false;
            RightImage.IsVisible = true;

            if(LblPlaceholder.TranslationY == PlaceholderBottom)
            {
                return;
            }

            await LblPlaceholder.TranslateTo(LblPlaceholder.TranslationX, PlaceholderBottom, 100, Easing.SinInOut);
        }

        private void OnButtonClicked(object sender, EventArgs e)
        {
            // Setting null raises SelectedItemPropertyChanged, which lowers the label and hides
            // this button. Because the binding is TwoWay, null also flows back to the bound
            // source.
            SetValue(SelectedItemProperty, null);
        }
    }
}
