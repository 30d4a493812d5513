using Xamarin.Forms;

namespace MivoVan.Services
{
    /// <summary>
    /// Reads brand strings and colours from the application's resource dictionary, so code uses
    /// the same values as the XAML.
    /// </summary>
    public class AppResourceManager
    {
        public static AppResourceManager Instance { get; } = new AppResourceManager();

        /// <summary>
        /// Null when the key is missing or not a string.
        /// </summary>
        public string GetString(string key) => TryGet(key, out var value) ? value as string : null;

        /// <summary>
        /// Color.Default when the key is missing or not a colour.
        /// </summary>
        public Color GetColor(string key) => TryGet(key, out var value) && value is Color color ? color : Color.Default;

        static bool TryGet(string key, out object value)
        {
            value = null;
            return Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value);
        }
    }
}
