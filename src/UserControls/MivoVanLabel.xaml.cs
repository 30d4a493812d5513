/*
 * A label built as an AbsoluteLayout: its bindable TextColor is forwarded to the inner hmLabel,
 * while Text and FontSize read and write hmLabel directly.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MivoVanLabel : AbsoluteLayout
	{
		/// <summary>
		/// The default is white and binding is two-way. The callback runs only on a change, so the
		/// default is never copied to hmLabel here.
		/// </summary>
		public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(MivoVanLabel), Color.White, 
			BindingMode.TwoWay, propertyChanged:OnTextColorPropertyChanged);

		public MivoVanLabel()
		{
			InitializeComponent();
		}

		static void OnTextColorPropertyChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if(bindable is MivoVanLabel control && newValue is Color color)
			{
				control.hmLabel.TextColor = color;
			}
		}

		public Color TextColor
		{
			get => (Color)GetValue(TextColorProperty);
			set => SetValue(TextColorProperty, value);
		}

		/// <summary>
		/// Text and FontSize are not bindable, so they can be set only as plain values, not through
		/// bindings.
		/// </summary>
		public string Text
		{
			get => hmLabel.Text;
			set => hmLabel.Text = value;
		}

		public double FontSize
		{
			get => hmLabel.FontSize;
			set => hmLabel.FontSize = value;
		}
	}
}
