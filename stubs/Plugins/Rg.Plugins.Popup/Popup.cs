// Stand-in of the Rg.Plugins.Popup package (not served here), old static API: popup pages shown over the current page.
// Nothing is drawn on this machine: PopupNavigation keeps a real stack of the open popups (so a run can find the open
// dialog and answer it through its view model) and prints what the user would see on the console, the phone's screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    /// <summary>Where the popup moves in from / out to.</summary>
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Enums;

    /// <summary>Scale-in/scale-out animation of a popup (only held here: nothing is animated).</summary>
    public class ScaleAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 1;
        public double ScaleOut { get; set; } = 1;
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(ScaleAnimation), typeof(PopupPage));
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public ScaleAnimation Animation { get => (ScaleAnimation)GetValue(AnimationProperty); set => SetValue(AnimationProperty, value); }
        /// <summary>True (default): a tap on the background around the popup closes it.</summary>
        public bool CloseWhenBackgroundIsClicked { get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty); set => SetValue(CloseWhenBackgroundIsClickedProperty, value); }

        /// <summary>Raised when the user taps the background around the popup.</summary>
        public event EventHandler BackgroundClicked;

        /// <summary>Does what a tap on the background does: raises BackgroundClicked, then, if
        /// CloseWhenBackgroundIsClicked and this popup is the top one, pops it.</summary>
        public Task SendBackgroundClick()
        {
            BackgroundClicked?.Invoke(this, EventArgs.Empty);
            return CloseWhenBackgroundIsClicked ? PopupNavigation.PopIfTopAsync(this) : Task.CompletedTask;
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>The open popups, bottom first (a snapshot).</summary>
        public static IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToArray(); } }

        /// <summary>Shows the popup on top of the others. Completes at once (nothing is animated).</summary>
        public static Task PushAsync(PopupPage page, bool animate = true) => Run(() =>
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (stack)
            {
                if (stack.Contains(page)) throw new InvalidOperationException("This popup is already shown.");
                stack.Add(page);
            }
            page.SendAppearing();
            Console.WriteLine("[popup] " + ScreenText(page));
        });

        /// <summary>Closes the top popup; fails (faulted task) with InvalidOperationException when none is open.</summary>
        public static Task PopAsync(bool animate = true) => Pop(null);

        internal static Task PopIfTopAsync(PopupPage page) => Pop(page);

        static Task Pop(PopupPage onlyIfTop) => Run(() =>
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0)
                {
                    if (onlyIfTop != null) return;
                    throw new InvalidOperationException("No popup to pop: the popup stack is empty.");
                }
                page = stack[stack.Count - 1];
                if (onlyIfTop != null && page != onlyIfTop) return;
                stack.RemoveAt(stack.Count - 1);
            }
            page.SendDisappearing();
            Console.WriteLine("[popup closed] " + ScreenText(page));
        });

        static Task Run(Action action)
        {
            try { action(); return Task.CompletedTask; }
            catch (Exception e) { return Task.FromException(e); }
        }

        /// <summary>The visible Label texts and [Button] texts of the popup, in tree order, on one line.</summary>
        static string ScreenText(PopupPage page)
        {
            var line = new StringBuilder();
            var lastWasButton = false;
            void Walk(Element element)
            {
                if (element is VisualElement visual && !visual.IsVisible) return;
                string text = null;
                var isButton = element is Button;
                if (element is Label label)
                    text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                else if (element is Button button && !string.IsNullOrWhiteSpace(button.Text))
                    text = "[" + button.Text.Trim() + "]";
                if (!string.IsNullOrWhiteSpace(text))
                {
                    if (line.Length > 0) line.Append(isButton && lastWasButton ? " " : " | ");
                    line.Append(string.Join(" ", text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)).Trim());
                    lastWasButton = isButton;
                }
                foreach (var child in element.LogicalChildren) Walk(child);
            }
            Walk(page);
            return line.Length > 0 ? line.ToString() : $"({(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title)})";
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>The same popup navigation, reached from a page's Navigation.</summary>
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.PopAsync(animate);
    }
}
