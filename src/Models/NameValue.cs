/*
 * Pairs a string name with a string value.
 */
namespace MivoVan.Models
{
    public class NameValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
