/*
 * Sends page views and named events to HockeyApp's MetricsManager.TrackEvent, but only while the
 * enableHockeyApp field is true. Every method is virtual, so a subclass can replace how tracking
 * and reporting are done.
 */
using System;
using System.Collections;
using HockeyApp.Android;
using HockeyApp.Android.Metrics;
using Xamarin.Forms;

namespace MivoVan.Helpers
{
    public class AppLogger
    {
        private readonly bool enableHockeyApp = true;

        public virtual void TrackPage(string page, string id = null)
        {
            if (enableHockeyApp)
            {
                // Page views are sent as plain events, so page "Home" becomes the event
                // "HomePage". The id argument is not part of the event name.
                MetricsManager.TrackEvent(page + "Page");
            }
        }

        public virtual void Track(string trackIdentifier)
        {
            if (enableHockeyApp)
            {
                MetricsManager.TrackEvent(trackIdentifier);
            }
        }

        public virtual void Track(string trackIdentifier, string key, string value)
        {
            if (enableHockeyApp)
            {
                // Key and value are folded into the event name, so Track("Filter", "Gender", "2")
                // sends the event "Filter-Gender-2".
                trackIdentifier += "-" + key + "-" + value;
                MetricsManager.TrackEvent(trackIdentifier);
            }
        }

        public virtual void Report(Exception exception = null, Severity warningLevel = Severity.Warning)
        { }

        public virtual void Report(Exception exception, IDictionary extraData, Severity warningLevel = Severity.Warning)
        { }

        public virtual void Report(Exception exception, string key, string value, Severity warningLevel = Severity.Warning)
        { }
    }
}
