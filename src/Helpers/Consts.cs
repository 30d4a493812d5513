/*
 * Holds one property key string and three severity levels in ascending declaration order.
 */
namespace MivoVan.Helpers
{
    public static class Consts
    {

        public static class Properties
        {
            public const string LoginInProgress = "LoginInProgress";
        }

    }

    public enum Severity
    {
        Warning,
        Error,
        Critical
    }
}
