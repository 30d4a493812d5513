/*
 * An Editor that measures itself again on each text change and never passes a height constraint
 * above 150 to the base measurement.
 */
using System;
using Xamarin.Forms;

namespace MivoVan.UserControls
{
	public class MivoVanFeedEditor : Editor
	{
		const double _maxHeight = 150;
		public MivoVanFeedEditor()
		{
			TextChanged += MivoVanFeedEditor_TextChanged;
		}

		void MivoVanFeedEditor_TextChanged(object sender, TextChangedEventArgs e)
		{
			// This makes OnMeasure run again so the changed text is sized under the clamp.
			InvalidateMeasure();
		}

		/// <summary>
		/// With an infinite height constraint Math.Min gives 150, and with 100 available it passes
		/// 100 through unchanged.
		/// </summary>
		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
			=> base.OnMeasure(widthConstraint, Math.Min(heightConstraint, _maxHeight));
	}
}
