using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MivoVan.ViewModels
{
    /// <summary>
    /// An ObservableCollection that can change many items with one notification: the *Without*
    /// methods change the list silently and FireNotificationChanged then tells the view once.
    /// </summary>
    public class ObservableCollectionEx<T> : ObservableCollection<T>
    {
        public void AddWithoutNotification(T item) => Items.Add(item);

        /// <summary>
        /// Puts the item at the top of the list.
        /// </summary>
        public void InsertWithoutNotification(T item) => Items.Insert(0, item);

        public void AddRangeWithNotification(IEnumerable<T> items)
        {
            foreach (var item in items)
                Items.Add(item);

            FireNotificationChanged();
        }

        public void RemoveRangeWithNotification(IEnumerable<T> items)
        {
            foreach (var item in items)
                Items.Remove(item);

            FireNotificationChanged();
        }

        public void FireNotificationChanged()
        {
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }
}
