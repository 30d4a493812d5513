/*
 * Builds a street map in code, puts it into the XAML grid, and on every appearance passes it to
 * the bound view model's command so the view model can set the map up.
 */
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

using MivoVan.ViewModels;
using MivoVan.UserControls;

namespace MivoVan.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class LocationPickPage : MivoVanContentPage
    {
        readonly ExtMap _map;

        public LocationPickPage(string title)
        {
			InitializeComponent();

            Title = title;

            _map = new ExtMap
            {
                MapType = MapType.Street
            };

            // Column 0, row 1; the span set next stretches it across two columns.
            pageGrid.Children.Add(_map, 0, 1);
            Grid.SetColumnSpan(_map, 2);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// BindingContext must already be a LocationPickViewModel here, otherwise viewModel is
			// null.
			var viewModel = BindingContext as LocationPickViewModel;
			// Runs on each appearance, passing the same map instance every time.
			viewModel.InitializeMapCommand.Execute(_map);
		}
    }
}
