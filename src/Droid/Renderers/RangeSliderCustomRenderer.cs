/*
 * Subclasses the range slider renderer and adds only constructors; the handle-based one ignores
 * its arguments.
 */
using System;
using Android.App;
using Android.Content;
using Xamarin.RangeSlider.Forms;

namespace MivoVan.Droid.Renderers
{
	public class RangeSliderCustomRenderer : RangeSliderRenderer
	{
	    public RangeSliderCustomRenderer () : base()
		{
		}

		public RangeSliderCustomRenderer(IntPtr handle, Android.Runtime.JniHandleOwnership transfer)
		{
		}
	}
}
