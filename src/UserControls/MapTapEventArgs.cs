/*
 * Event data holding one Xamarin.Forms.Maps Position, which the raiser of the event sets.
 */
using System;
using Xamarin.Forms.Maps;

namespace MivoVan.UserControls
{
    public class MapTapEventArgs : EventArgs
    {
        public Position Position { get; set; }
    }
}
