/*
 * Restyles every Xamarin.Forms Entry in the app, because the renderer is registered for the Entry
 * type itself. After the base renderer runs, the text is centred vertically, the bordered
 * background drawable is applied and a transparent color filter clears any previous filter.
 * Exceptions are logged instead of thrown.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using MivoVan.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

[assembly: ExportRenderer(typeof(Entry), typeof(CustomEntryRenderer))]

namespace MivoVan.Droid.Renderers
{
    public class CustomEntryRenderer : EntryRenderer
    {
        public CustomEntryRenderer(Context context) : base(context)
        {
        }

        public CustomEntryRenderer(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(Android.App.Application.Context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
			try
			{
				base.OnElementChanged(e);

				if (Control != null)
				{
					// Vertically centres the text inside the custom bordered background and keeps the
					// horizontal alignment the base renderer set.
					Control.Gravity = (Control.Gravity & GravityFlags.RelativeHorizontalGravityMask) | GravityFlags.CenterVertical;

					// The background has to be set before the next line, which changes the filter
					// of this new drawable.
					Control.SetBackgroundResource(Resource.Drawable.background_border);

					// This clears any prior color filter. A transparent colour with SrcAtop leaves
					// the border's own pixels unchanged.
					Control.Background.SetColorFilter(Android.Graphics.Color.Transparent, PorterDuff.Mode.SrcAtop);
				}
			}
			catch (Exception ex)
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
	}
}
