/*
 * A checkbox control built on an AbsoluteLayout, with its state held in two two-way bindable
 * properties. Setting Checked, whether from a binding or from a tap, runs a change callback that
 * shows one of two images and hides the other. Setting Text copies the string into the Placeholder
 * element. The named elements come from the XAML that InitializeComponent loads.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanCheckbox : AbsoluteLayout
    {
        /// <summary>
        /// The callback runs only when the value changes, so a new control keeps the image
        /// visibility from its XAML until Checked first becomes true.
        /// </summary>
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
            propertyName: "Checked",
            returnType: typeof(bool),
            declaringType: typeof(MivoVanCheckbox),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnCheckedPropertyPropertyChanged);

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: "Text",
            returnType: typeof(string),
            declaringType: typeof(MivoVanCheckbox),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnTextPropertyChanged);

        public MivoVanCheckbox()
        {
            InitializeComponent();
        }

        private static void OnTextPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MivoVanCheckbox hmCheckbox)
            {
                // A null Text is not a string, so the Placeholder keeps its previous text.
                if (newValue is string text)
                    hmCheckbox.Placeholder.Text = text;
            }
        }

        private static void OnCheckedPropertyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if (bindable is MivoVanCheckbox hmCheckbox)
            {
                // After every change exactly one image is visible: true shows ImageChecked and
                // false shows ImageUnchecked.
                hmCheckbox.ImageChecked.IsVisible = (bool)newvalue;
                hmCheckbox.ImageUnchecked.IsVisible = !(bool)newvalue;
            }
        }

        public bool Checked
        {
            get => (bool)GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // The tap goes through the property setter, so the change callback swaps the images
            // and a two-way binding pushes the new value back to its source.
            Checked = !Checked;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }
}
