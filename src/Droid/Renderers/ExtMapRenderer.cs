/*
 * Turns taps on the native Google map into ExtMap.OnTap calls that carry a latitude and longitude
 * Position. OnElementChanged detaches the click handler from any earlier map and then asks the
 * control for its map asynchronously. OnMapReady stores the map and subscribes to its clicks.
 */
using System;
using Android.Gms.Maps;
using MivoVan.Droid.Renderers;
using MivoVan.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtMap), typeof(ExtMapRenderer))]

namespace MivoVan.Droid.Renderers
{
	public class ExtMapRenderer : MapRenderer, IOnMapReadyCallback
	{
        private GoogleMap _map;

		/// <summary>
		/// The parameterless constructor uses the application context.
		/// </summary>
		public ExtMapRenderer() : base(Android.App.Application.Context)
		{
		}

		public ExtMapRenderer(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
			: base(Android.App.Application.Context)
		{
		}
     
        protected override void OnMapReady(GoogleMap map)
        {
            base.OnMapReady(map);         
            _map = map;

            if (_map != null)
            {
                _map.MapClick += googleMap_MapClick;                
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {          
			try
			{
				// Unsubscribing before the element changes stops a reused renderer from keeping a
				// handler on the old map. It also prevents the same click from being handled
				// twice.
				if (_map != null)
				{
					_map.MapClick -= googleMap_MapClick;
				}

				base.OnElementChanged(e);

  
				if (Control != null)
				{
					// GetMapAsync calls OnMapReady later with the map instance.
					Control.GetMapAsync(this);
				}
			}
			catch (Exception ex)
			{
				App.NLogLogger.Error(ex, ex.Message);
			}
        }

		protected override void OnDetachedFromWindow()
		{
			if (Element == null)
			{
				return;
			}

			base.OnDetachedFromWindow();
		}

        private void googleMap_MapClick(object sender, GoogleMap.MapClickEventArgs e)
        {
            (Element as ExtMap).OnTap(new Position(e.Point.Latitude, e.Point.Longitude));
        }
    }
}
