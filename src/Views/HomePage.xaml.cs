/*
 * Restores the list's scroll position when the page reappears. Each appearing item is passed to
 * the view model's command, and the page records that item and whether the indices were rising.
 * OnAppearing then scrolls back to it, placing it at the end when the list was scrolling down and
 * at the start otherwise.
 */
using System;

using Xamarin.Forms;

using MivoVan.Models;
using MivoVan.ViewModels;
using MivoVan.UserControls;

namespace MivoVan.Views
{
    public partial class HomePage : MivoVanContentPage
    {
        /// <summary>
        /// Skips nested appearing events raised while one is being handled.
        /// </summary>
        bool _handleItemAppearingIsBusy;
        bool _scrollingDown = true;
        ITemplate lastItem;

        public HomePage()
        {
            InitializeComponent();

            LoadTitleBar();
        }

        protected override void OnAppearing()
        {
            try
            {
                // Any exception from ScrollTo, such as before any item has appeared, is swallowed.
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
                // ignored
            }
            base.OnAppearing();
        }

        void Handle_ItemTapped(object sender, Xamarin.Forms.ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            // Mark cell as deselect
            ((ListView)sender).SelectedItem = null;
        }


        void Handle_ItemAppearing(object sender, Xamarin.Forms.ItemVisibilityEventArgs e)
        {
            if (_handleItemAppearingIsBusy) return;
            _handleItemAppearingIsBusy = true;

            HomeViewModel vm = BindingContext as HomeViewModel;
            vm?.ItemAppearingCommand?.Execute(e.Item);

            // remember the scroll direction and the last shown item to restore the position later
            try
            {
                // With no previous item the lifted comparison is false; indices 4 then 5 give
                // true.
                _scrollingDown = lastItem?.Index < ((ITemplate)e.Item).Index;
                lastItem = (ITemplate)e.Item;
            }
            catch
            {
                // ignored
            }

            _handleItemAppearingIsBusy = false;
        }

    }
}
