// Stand-in of the BottomBar.XamarinForms assembly (package BottomBar.XamarinForms, not served here): a TabbedPage whose
// tabs sit in a bar at the bottom, with a theme and per-tab badge counts. Nothing is drawn here; it holds its values
// and prints a badge when it changes.
using Xamarin.Forms;

namespace BottomBar.XamarinForms
{
    /// <summary>Theme of the bottom bar. The app reads it from a resource holding the int 1 (a dark bar).</summary>
    public enum BarThemeTypes { Light = 0, Dark = 1 }

    public class BottomBarPage : TabbedPage
    {
        public static readonly BindableProperty FixedModeProperty =
            BindableProperty.Create(nameof(FixedMode), typeof(bool), typeof(BottomBarPage), false);
        public static readonly BindableProperty BarThemeProperty =
            BindableProperty.Create(nameof(BarTheme), typeof(BarThemeTypes), typeof(BottomBarPage), BarThemeTypes.Light);

        /// <summary>True: every tab shows its title all the time (no shifting tabs).</summary>
        public bool FixedMode { get => (bool)GetValue(FixedModeProperty); set => SetValue(FixedModeProperty, value); }
        public BarThemeTypes BarTheme { get => (BarThemeTypes)GetValue(BarThemeProperty); set => SetValue(BarThemeProperty, value); }
    }

    public static class BottomBarPageExtensions
    {
        /// <summary>Attached to a tab page: the number shown in its tab's badge (0 = no badge).</summary>
        public static readonly BindableProperty BadgeCountProperty =
            BindableProperty.CreateAttached("BadgeCount", typeof(int), typeof(BottomBarPageExtensions), 0);

        /// <summary>Sets the badge and prints it, as the phone prints what the user sees.</summary>
        public static void SetBadgeCount(this BindableObject view, int badgeCount)
        {
            if (view.GetBadgeCount() != badgeCount)
                System.Console.WriteLine("[badge] " + (view as Page)?.Title + " " + badgeCount);
            view.SetValue(BadgeCountProperty, badgeCount);
        }

        public static int GetBadgeCount(this BindableObject view) => (int)view.GetValue(BadgeCountProperty);
    }
}
