// Stand-in of HockeySDK (HockeyApp.Android.Metrics.MetricsManager): package not served here.
// Nothing is sent anywhere: the tracked events are kept in memory, in order.
using System.Collections.Generic;

namespace HockeyApp.Android.Metrics
{
    public static class MetricsManager
    {
        static readonly List<string> Events = new List<string>();

        public static void TrackEvent(string eventName)
        {
            lock (Events)
                Events.Add(eventName);
        }

        public static IReadOnlyList<string> TrackedEvents
        {
            get
            {
                lock (Events)
                    return Events.ToArray();
            }
        }
    }
}
