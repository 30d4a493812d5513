/*
 * Event data carrying the OptionsResult picked when an options menu closes.
 */
using System;

namespace MivoVan.Models
{
    public class OptionsClosedEventArgs : EventArgs
    {
        public OptionsResult Result { get; set; }
    }
}
