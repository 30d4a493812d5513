/*
 * A XAML markup extension that splits ResourceKeys on '|', looks up each key through AppResources
 * and fills StringFormat with the texts, uppercasing the result when ConvertUppercase is set. For
 * example, keys "A|B" with format "{0}: {1}" give the two looked-up texts joined by a colon.
 */
using System;
using System.Linq;
using MivoVan.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MivoVan.MarkupExtensions
{
    [ContentProperty("ResourceKeys")]
    public class TextResourceFormatter : IMarkupExtension
    {
        public string ResourceKeys { get; set; }
        public string StringFormat { get; set; } = "{0}";
        public bool ConvertUppercase { get; set; }

        public static AppResourceManager AppResources { get; set; } = AppResourceManager.Instance;

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // Empty keys, an empty format or a null AppResources give an empty string instead.
            if (!string.IsNullOrEmpty(ResourceKeys) && !string.IsNullOrEmpty(StringFormat) && AppResources != null)
            {
                string[] resourceTexts = ResourceKeys.Split('|').Select(x => AppResources.GetString(x)).ToArray();
                // A format with more slots than keys throws FormatException.
                var formattedString = string.Format(StringFormat, resourceTexts);
                if (ConvertUppercase)
                    formattedString = formattedString.ToUpper();
                return formattedString;
            }

            return string.Empty;
        }
    }
}
