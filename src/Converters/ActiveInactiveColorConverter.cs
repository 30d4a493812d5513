using System;
using System.Globalization;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.Converters
{
    /// <summary>
    /// The selected tab button takes the Accent colour, the other one the Inactive colour.
    /// </summary>
    public class ActiveInactiveColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            AppResourceManager.Instance.GetColor(value is bool active && active ? "Accent" : "Inactive");

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
