using System;
using Xamarin.Forms.Maps;

namespace MivoVan.UserControls
{
    /// <summary>
    /// A map that reports taps: the platform renderer calls OnTap with the tapped position.
    /// </summary>
    public class ExtMap : Map
    {
        public event EventHandler<MapTapEventArgs> Tapped;

        public void OnTap(Position position)
        {
            Tapped?.Invoke(this, new MapTapEventArgs { Position = position });
        }
    }
}
