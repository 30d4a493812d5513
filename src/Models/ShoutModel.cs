/*
 * Holds a shout: its message text, reach range, purchase reference and center location.
 */
using System;

namespace MivoVan.Models
{
    public class ShoutModel
    {
        public string Message { get; set; }

        public int Range { get; set; }

        public string PurchaseReference { get; set; }

        public Location CenterLocation { get; set; }
    }
}
