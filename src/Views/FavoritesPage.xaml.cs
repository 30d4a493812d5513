/*
 * Restores the list's scroll position when the page reappears, using the last item reported as
 * appearing and the scroll direction; Handle_ItemAppearing records both and passes each appearing
 * item to the view model command.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MivoVan.UserControls;
using MivoVan.ViewModels;
using MivoVan.Helpers;
using MivoVan.Models;

namespace MivoVan.Views
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class FavoritesPage : MivoVanContentPage
    {
        bool _handleItemAppearingIsBusy;
        ITemplate lastItem;
        bool _scrollingDown = true;
        public FavoritesPage ()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            try
            {
                // When scrolling down, the remembered item is placed at the bottom edge; otherwise
                // it goes at the top.
                if (_scrollingDown)
                {
                    FlowListView.ScrollTo(lastItem, ScrollToPosition.End, false);
                }
                else
                {
                    FlowListView.ScrollTo(lastItem, ScrollToPosition.Start, false);
                }
            }
            catch
            {

            }
            base.OnAppearing();
        }
        void Handle_ItemTapped (object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null) {
				return;
			}

			((ListView)sender).SelectedItem = null; 
		}
        void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Skips calls that arrive before the previous one has finished.
            if (_handleItemAppearingIsBusy)
                return;

            _handleItemAppearingIsBusy = true;
            var vm = BindingContext as FavoritesViewModel;
            vm?.ItemAppearingCommand?.Execute(e.Item);
            try
            {
                // With no previous item, the lifted comparison gives false; a previous Index of 4
                // and a new Index of 5 gives true. An item that is not ITemplate throws here,
                // which leaves both fields unchanged.
                _scrollingDown = lastItem?.Index < ((ITemplate)e.Item).Index;
                lastItem = e.Item as ITemplate;
            }
            catch
            {

            }

            _handleItemAppearingIsBusy = false;
        }
    }
}
