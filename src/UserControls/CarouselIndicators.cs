/*
 * Keeps one Image child per item of ItemsSource and rebuilds them all whenever Position or
 * ItemsSource changes, since both bindable properties share the Refresh callback. The size and
 * image-name properties are plain CLR properties that trigger nothing, so they only take effect at
 * the next rebuild and should be set before either bindable property changes. Items added to a
 * collection that stays assigned are not noticed either.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace MivoVan.UserControls
{
    /// <summary>
    /// A row of dots under a carousel: one per item, the one at Position drawn with
    /// SelectedIndicator and the others with UnselectedIndicator.
    /// </summary>
    public class CarouselIndicators : StackLayout
    {
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselIndicators), 0, propertyChanged: Refresh);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselIndicators), null, propertyChanged: Refresh);

        public CarouselIndicators()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        public int Position
        {
            get => (int)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public double IndicatorHeight { get; set; }

        public double IndicatorWidth { get; set; }

        public string SelectedIndicator { get; set; }

        public string UnselectedIndicator { get; set; }

        static void Refresh(BindableObject bindable, object oldValue, object newValue)
        {
            var indicators = (CarouselIndicators)bindable;
            // The count comes from enumerating ItemsSource, and null counts as 0, which leaves the
            // row empty. With 3 items and Position 1 the row is unselected, selected, unselected;
            // a Position outside 0 to 2 leaves all three unselected.
            var count = indicators.ItemsSource?.Cast<object>().Count() ?? 0;

            indicators.Children.Clear();

            for (var i = 0; i < count; i++)
            {
                indicators.Children.Add(new Image
                {
                    Source = i == indicators.Position ? indicators.SelectedIndicator : indicators.UnselectedIndicator,
                    WidthRequest = indicators.IndicatorWidth,
                    HeightRequest = indicators.IndicatorHeight
                });
            }
        }
    }
}
