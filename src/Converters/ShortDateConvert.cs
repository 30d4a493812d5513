/*
 * Shows a DateTime as a short date in the binding's culture and parses it back again. Any other
 * value passes through unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace MivoVan.Converters
{
    public class ShortDateConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is DateTime date ? date.ToString("d", culture) : value;

        /// <summary>
        /// Text that does not parse, or a value that is not a string, is returned as it came in.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            DateTime.TryParse(value as string, culture, DateTimeStyles.None, out var date) ? date : value;
    }
}
