/*
 * Sets a numeric badge on a tab item passed as an untyped object.
 */
namespace MivoVan.Services
{
    public interface ISetTabBadgService
    {
        void SetBadgeCount(object tabItem, int badgeCount);
    }
}
