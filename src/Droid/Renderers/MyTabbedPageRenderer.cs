/*
 * Passes repeated taps on the current tab to the main tabbed page. The first reselect after
 * construction, and the first after each tab selection, are left out. OnTabSelected sets
 * _isTabSwap; the next OnTabReSelected only clears it, and later ones call HandleTabReselected
 * before the base handling.
 */
using Android.Text;
using BottomBar.Droid.Renderers;
using MivoVan.Views;

namespace MivoVan.Droid.Renderers
{
	public class MyTabbedPageRenderer : BottomBarPageRenderer
	{
		private bool _isTabSwap = true;

		public MyTabbedPageRenderer(global::System.IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer)
		{
		}

		public MyTabbedPageRenderer()
		{

		}

		public override void OnTabReSelected(int position)
		{
			if (_isTabSwap)
				_isTabSwap = false;
			else
			{
				if (Element is MainTabbedPage mainPage)
				{
					mainPage.HandleTabReselected(position);
				}
			}

			base.OnTabReSelected(position);
		}

		public override void OnTabSelected(int position)
		{
			_isTabSwap = true;
			base.OnTabSelected(position);
		}

        protected override void OnDetachedFromWindow()
        {
            if (Element == null)
                return;
            base.OnDetachedFromWindow();
        }
    }
}
