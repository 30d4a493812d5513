/*
 * Reads a typed value from Application.Properties and returns defaultValue when the key is absent.
 * A stored value of another type makes the cast throw InvalidCastException.
 */
using Xamarin.Forms;

namespace MivoVan.Helpers
{
    public static class ApplicationExtension
    {
        public static T GetPropertyValueSafe<T>(this Application app, string propertyKey, T defaultValue = default(T))
        {
            if (app.Properties.ContainsKey(propertyKey))
                return (T)app.Properties[propertyKey];

            return defaultValue;
        }
    }
}
