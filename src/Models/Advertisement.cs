/*
 * Describes an advertisement by name and visibility, with a fixed Height of 132.
 */
namespace MivoVan.Models
{
    public class Advertisement
    {
        public Advertisement()
        {
        }

        public Advertisement(string name, bool isVisible, int height)
        {
            Name = name;
            IsVisible = isVisible;
        }

        public string Name { get; set; }
        public bool IsVisible { get; set; }

        public int Height { get { return 132; }}
    }
}
