/*
 * A titled, tappable region: its bindable Title and Command are copied by their change callbacks
 * onto the XAML-defined TitleControl label and TapGestureRecognizer, while TextColor reads and
 * writes the label directly.
 */
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MivoVanControlRegion : ContentView
	{
		public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(MivoVanControlRegion), null, propertyChanged: OnTitleChanged);
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MivoVanControlRegion), null, propertyChanged: OnCommandChanged);

		public MivoVanControlRegion()
		{
			InitializeComponent();
		}

		public string Title { get => (string) GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
		/// <summary>
		/// This is a plain property rather than a bindable one, so it cannot be the target of a
		/// binding.
		/// </summary>
		public Color TextColor
		{
			get => TitleControl.TextColor;
			set => TitleControl.TextColor = value;
		}

		public static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// A null new title fails the string pattern, so the label keeps its previous text.
			if (bindable is MivoVanControlRegion control && newValue is string title)
			{
				control.TitleControl.Text = title;
			}
		}

		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

		public static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// The same holds for a null command: the recognizer keeps the last command it was
			// given.
			if (bindable is MivoVanControlRegion && newValue is ICommand command)
			{
				((MivoVanControlRegion)bindable).TapGestureRecognizer.Command = command;
			}
		}
	}
}
