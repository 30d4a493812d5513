namespace MivoVan
{
    /// <summary>
    /// Per-platform settings supplied by the host; all read-only.
    /// </summary>
    public interface IAppConfig
    {
        string ApiBaseUrl { get; }

        string HockeyAppId { get; }

        string AdmobAppId { get; }

        string AdmobAdId { get; }

        /// <summary>
        /// The address of the geocoding web service; null for the public one.
        /// </summary>
        string GoogleMapsBaseUrl { get; }
    }
}
