using Plugin.Settings;

namespace MivoVan.Helpers
{
    /// <summary>
    /// App settings kept on the device through Plugin.Settings, so they survive restarts.
    /// </summary>
    public static class Settings
    {
        const string IsFirstRunKey = "IsFirstRun";
        const string IsMetricUnitsKey = "IsMetricUnits";
        const string IsConnectedKey = "IsConnected";

        /// <summary>
        /// True until the welcome screen has been left once.
        /// </summary>
        public static bool IsFirstRun
        {
            get => CrossSettings.Current.GetValueOrDefault(IsFirstRunKey, true);
            set => CrossSettings.Current.AddOrUpdateValue(IsFirstRunKey, value);
        }

        /// <summary>
        /// Metric (cm, kg, km) when true, imperial (inch, lbs, miles) when false.
        /// </summary>
        public static bool IsMetricUnits
        {
            get => CrossSettings.Current.GetValueOrDefault(IsMetricUnitsKey, false);
            set => CrossSettings.Current.AddOrUpdateValue(IsMetricUnitsKey, value);
        }

        /// <summary>
        /// The last network state reported by the connectivity plugin.
        /// </summary>
        public static bool IsConnected
        {
            get => CrossSettings.Current.GetValueOrDefault(IsConnectedKey, true);
            set => CrossSettings.Current.AddOrUpdateValue(IsConnectedKey, value);
        }
    }
}
