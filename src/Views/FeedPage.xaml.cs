/*
 * Code-behind for a Xamarin.Forms feed page that remembers the last list item shown and scrolls
 * back to it on reappearing. It also forwards item-appearing events to the view model's command,
 * clears list selection after taps, and remeasures the input as text changes.
 */
namespace MivoVan.Views
{
    using MivoVan.Models.Api.Feed;
    using MivoVan.ViewModels;
    using MivoVan.UserControls;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedPage
        : MivoVanContentPage
    {
        /// <summary>
        /// Skips item-appearing events that arrive while one is still being handled.
        /// </summary>
        bool _itemAppearingBusy = false;
        FeedDto lastItem = null;

        protected override void OnAppearing()
        {
            try
            {
                // lastItem is null until an item has appeared, and any exception from the scroll
                // is ignored.
                this.FeedList.ScrollTo(this.lastItem, ScrollToPosition.Start, false);
            }
            catch { /* swallow! */ }

            base.OnAppearing();
        }

        public FeedPage()
        {
            InitializeComponent();
        }

        void ListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }

        void ListView_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (this._itemAppearingBusy)
                return;

            this._itemAppearingBusy = true;

            (BindingContext as FeedViewModel)?.ItemAppearingCommand?.Execute(e.Item);
            try
            {
                // A non-FeedDto item throws here, so the previous lastItem is kept.
                this.lastItem = (FeedDto)e.Item;
            }
            catch { /* swallow! */ }
            this._itemAppearingBusy = false;
        }

        void feedInput_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(this.feedInput == null)
            {
                return;
            }
            // Calls View's non-public InvalidateMeasure through reflection so the entry is
            // measured again for its new text.
            var method = typeof(View).GetMethod("InvalidateMeasure", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            method.Invoke(this.feedInput, null);
        }
    }
}
