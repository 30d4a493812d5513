/*
 * Event data that hands the closed dialog's DialogResult to its handlers.
 */
using System;

namespace MivoVan.Models
{
    public class DialogClosedEventArgs : EventArgs
    {
        public DialogResult Result { get; set; }
    }
}
