/*
 * Remembers the last list item reported as appearing and whether indices were rising, so the page
 * scrolls back to that item when it reappears, aligning it at the end or the start. Each appearing
 * item is also passed to the view model's command.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using NLog;
using HockeyApp;

namespace MivoVan.Views
{
	using Models;
	using UserControls;
	using ViewModels;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FlashPage : MivoVanContentPage
	{
		/// <summary>
		/// Drops ItemAppearing events that arrive while one is still being handled.
		/// </summary>
		private bool _handleItemAppearingIsBusy;
		private ITemplate lastItem;
		private bool _scrollingDown = true;

		public FlashPage()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
            try
            {
				// Any exception from ScrollTo is swallowed so the page still appears.
				if(_scrollingDown)
				{
					FlowListView.ScrollTo(lastItem, ScrollToPosition.End, false);
				}
				else{
					FlowListView.ScrollTo(lastItem, ScrollToPosition.Start, false);
				}
            }
			catch
			{ 
			
			}

			base.OnAppearing();
		}

		void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (e.Item == null)
				return;
			((ListView)sender).SelectedItem = null;
		}

		void Handle_ItemAppearing(object sender, ItemVisibilityEventArgs e)
		{
			if (_handleItemAppearingIsBusy)
				return;

			_handleItemAppearingIsBusy = true;
			var vm = this.BindingContext as FlashViewModel;
			vm?.ItemAppearingCommand?.Execute(e.Item);
			

			try
			{
						// With no previous item, the lifted comparison is false, so direction
						// becomes upward. For example, previous index 4 and new index 5 gives
						// downward. A non-ITemplate item throws on the cast and leaves lastItem
						// unchanged.
						if(lastItem?.Index < ((ITemplate)e.Item).Index){
							_scrollingDown = true;
						}else{
							_scrollingDown = false;
						}

						lastItem = ((ITemplate)e.Item);

			}
			catch
			{ 

			}

			_handleItemAppearingIsBusy = false;

		}
	}
}
