/*
 * A checkbox without a label: a single two-way Checked property whose change callback switches
 * between a checked and an unchecked image, and a tap handler that inverts the property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanCheckboxWithoutText : AbsoluteLayout
    {
        public static readonly BindableProperty CheckedProperty = BindableProperty.Create(
            propertyName: "Checked",
            returnType: typeof(bool),
            declaringType: typeof(MivoVanCheckboxWithoutText),
            defaultValue: default(bool),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnCheckedPropertyPropertyChanged);

        public MivoVanCheckboxWithoutText()
        {
            InitializeComponent();
        }

        private static void OnCheckedPropertyPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // Unlike the labelled variant, this uses a direct cast instead of a type test before
            // touching the images.
            var checkbox = (MivoVanCheckboxWithoutText) bindable;
            // Each change leaves exactly one of the two images visible.
            checkbox.ImageChecked.IsVisible = (bool) newvalue;
            checkbox.ImageUnchecked.IsVisible = !(bool) newvalue;
        }

        public bool Checked
        {
            get => (bool) GetValue(CheckedProperty);
            set => SetValue(CheckedProperty, value);
        }

        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            // Inverting through the setter fires the change callback and updates any two-way
            // binding.
            Checked = !Checked;
        }
    }
}
