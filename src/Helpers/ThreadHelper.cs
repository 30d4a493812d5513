namespace MivoVan.Helpers
{
    public static class ThreadHelper
    {
        /// <summary>
        /// The managed id of the UI thread, recorded once at start-up.
        /// </summary>
        public static int MainThreadId { get; private set; }

        public static void Initialize(int mainThreadId)
        {
            MainThreadId = mainThreadId;
        }
    }
}
