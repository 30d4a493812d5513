/*
 * Holds the lower and upper integer bounds of a range slider.
 */
namespace MivoVan.Models
{
    public class RangeValue
    {
        public int UpperValue { get; set; }
        public int LowerValue { get; set; }
    }
}
