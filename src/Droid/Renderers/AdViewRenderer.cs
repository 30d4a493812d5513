/*
 * Renders AdControlView as a Google Mobile Ads medium-rectangle banner. The first OnElementChanged
 * call without a native control creates the AdView, assigns the configured ad unit id, requests an
 * ad and installs it as the native control. Dispose destroys the AdView.
 */
using System;
using Android.Content;
using Android.Gms.Ads;
using Android.Widget;
using MivoVan.UserControls;
using MivoVan.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ViewGroup = Android.Views.ViewGroup;

[assembly: ExportRenderer(typeof(AdControlView), typeof(AdViewRenderer))]

namespace MivoVan.Droid.Renderers
{
    public class AdViewRenderer : ViewRenderer<AdControlView, AdView>
    {
		private AdView _adView;

		public AdViewRenderer(Context context) : base(context)
		{
		}

        /// <summary>
        /// This constructor is used when Android creates the managed wrapper through JNI. It
        /// ignores the handle and uses the application context.
        /// </summary>
        public AdViewRenderer(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
			: base(Android.App.Application.Context)
		{
		}

		private void CreateNativeAdControl()
		{
            // The guard keeps the renderer to a single AdView, even if this method runs again.
            if(_adView != null)
                return;

			var adUnitId = AppConfig.AdmobAdId;

			_adView = new AdView(Context);
			_adView.AdSize = AdSize.MediumRectangle;
			_adView.AdUnitId = adUnitId;

			// Wrap-content sizing lets the view take the fixed size of the medium-rectangle ad.
			var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			_adView.LayoutParameters = layoutParams;
            _adView.LoadAd(new AdRequest.Builder().Build());
		}

		protected override void OnElementChanged(ElementChangedEventArgs<AdControlView> e)
		{
			try
			{
				base.OnElementChanged(e);

				if (Control == null)
				{
					CreateNativeAdControl();

					SetNativeControl(_adView);
				}
			}
            catch(Exception ex)
            {
				App.NLogLogger.Error(ex, ex.Message);
            }
		}

		protected override void OnDetachedFromWindow()
		{
			// When no Element is attached, the method returns early and the base detach logic does
			// not run.
			if (Element == null)
			{
				return;
			}

			base.OnDetachedFromWindow();
		}

		/// <summary>
		/// Destroys the ad view with the renderer, so its web view and ad resources are released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && _adView != null)
			{
				_adView.Destroy();
				_adView = null;
			}

			base.Dispose(disposing);
		}
	}
}
