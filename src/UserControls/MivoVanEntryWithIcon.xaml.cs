/*
 * Wraps an Entry and an icon image in an AbsoluteLayout, and binds the entry's text two-way to
 * this control's bindable Text property so page bindings and typing stay in sync. Icon and
 * TextColor forward straight to the child views, and a tap moves focus to the entry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MivoVanEntryWithIcon : AbsoluteLayout
    {
        /// <summary>
        /// Two-way by default, so a page binding to Text gets what the user types without naming a
        /// mode.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MivoVanEntryWithIcon), string.Empty, BindingMode.TwoWay);
        private string _icon;

        public MivoVanEntryWithIcon()
        {
            InitializeComponent();
            // The entry's context is this control rather than the inherited page context, so the
            // path "Text" below resolves to the Text property here.
            Input.BindingContext = this;
            Input.SetBinding(Entry.TextProperty, "Text", BindingMode.TwoWay);
        }
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        public string Icon
        {
            get
            {
                return _icon;
            }
            set
            {
                _icon = value;
                // The string is turned into an ImageSource by implicit conversion.
                IconImage.Source = _icon;
            }
        }
        public Color TextColor
        {
            get
            {
                return Input.TextColor;
            }
            set
            {
                Input.TextColor = value;
            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Focus is queued on the UI thread rather than set inside the gesture handler.
            Device.BeginInvokeOnMainThread(() => {
                Input.Focus();
            });
        }
    }
}
