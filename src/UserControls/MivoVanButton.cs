using System;

using Android.App;
using Android.Runtime;
using Xamarin.Forms;

namespace MivoVan.UserControls
{
	/// <summary>
	/// Button that plays a short scale animation when clicked.
	/// </summary>
	public class MivoVanButton : Xamarin.Forms.Button
	{
		bool _animating = false;

		/// <summary>
		/// Initializes a new instance of the <see cref="MivoVanButton"/> class.
		/// </summary>
		public MivoVanButton()
		{
			Clicked += async (sender, e) =>
			{
				// Taps arriving while the grow-and-shrink runs are ignored, so scale animations
				// never overlap.
				if (_animating == false)
				{
					_animating = true;
					var btn = (MivoVanButton)sender;
					await btn.ScaleTo(1.1, 100);
					// Restores normal size; the flag clears only after both steps finish.
					await btn.ScaleTo(1, 100);
					_animating = false;
				}
			};
		}
	}
}
