/*
 * Restyles the native EditText behind CustomEditor. After the base renderer creates the control,
 * the background is replaced with the drawable "background" and a transparent color filter is
 * applied. Any exception is logged instead of thrown.
 */
using Android.Content;
using Android.Graphics;
using MivoVan.Droid.Renderers;
using MivoVan.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using System;

[assembly: ExportRenderer(typeof(CustomEditor), typeof(CustomEditorRenderer))]

namespace MivoVan.Droid.Renderers
{
    class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        public CustomEditorRenderer(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
            : base(Android.App.Application.Context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
			try
			{
				base.OnElementChanged(e);


				if (Control != null)
				{
					// The background has to be set before the next line, because that line changes
					// the filter of this new drawable.
					Control.SetBackgroundResource(Resource.Drawable.background);

					// This replaces any existing color filter on the drawable. A fully transparent
					// colour with SrcAtop leaves the drawable's own pixels unchanged.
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
