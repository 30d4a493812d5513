/*
 * Build empties the single horizontal StackLayout inside the scroll view and refills it with a
 * fresh view per item, plus the add tile. It runs once in the constructor, whenever ItemsSource is
 * replaced, and on each change of an observable collection, so every change re-creates all views.
 * ItemTemplate is a plain property that triggers no rebuild, so it must be set before ItemsSource
 * or only the add tile shows.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.UserControls
{
    /// <summary>
    /// A horizontal strip of photos, one ItemTemplate view per item of ItemsSource, followed by an
    /// "add photo" tile that runs AddCommand. It follows changes of an observable ItemsSource.
    /// </summary>
    public class MivoVanImageGallery : ScrollView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(MivoVanImageGallery), null, propertyChanged: OnItemsSourceChanged);

        public static readonly BindableProperty AddCommandProperty =
            BindableProperty.Create(nameof(AddCommand), typeof(ICommand), typeof(MivoVanImageGallery));

        readonly StackLayout _strip = new StackLayout { Orientation = StackOrientation.Horizontal };

        public MivoVanImageGallery()
        {
            Orientation = ScrollOrientation.Horizontal;
            Content = _strip;
            Build();
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public ICommand AddCommand
        {
            get => (ICommand)GetValue(AddCommandProperty);
            set => SetValue(AddCommandProperty, value);
        }

        public DataTemplate ItemTemplate { get; set; }

        static void OnItemsSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var gallery = (MivoVanImageGallery)bindable;

            // Unsubscribing from the replaced collection stops its later changes from rebuilding
            // this gallery.
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= gallery.OnItemsChanged;

            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += gallery.OnItemsChanged;

            gallery.Build();
        }

        /// <summary>
        /// Change events may come from any thread, so the rebuild is posted to the main thread.
        /// Adding five items queues five full rebuilds.
        /// </summary>
        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Device.BeginInvokeOnMainThread(Build);

        void Build()
        {
            _strip.Children.Clear();

            if (ItemsSource != null && ItemTemplate != null)
            {
                foreach (var item in ItemsSource)
                {
                    var view = (View)ItemTemplate.CreateContent();
                    view.BindingContext = item;
                    _strip.Children.Add(view);
                }
            }

            var addTile = new Image { Source = "add_profile.png", HeightRequest = 128, WidthRequest = 128 };
            // The command is read at tap time, so an AddCommand bound after the tile was built is
            // still used. A null command makes the tap do nothing.
            addTile.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => AddCommand?.Execute(null)) });
            _strip.Children.Add(addTile);
        }
    }
}
