/*
 * One menu entry: an id, a title, and the command run when it is tapped.
 */
using System.Windows.Input;

namespace MivoVan.Models
{
    public class MenuPageItem
    {
        public MenuPageItem()
        { 
        }

        public int Id { get; set; }
        public string Title { get; set; }
        public ICommand ItemTapCommand { get; set; }
    }
}
