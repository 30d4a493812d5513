/*
 * An observable collection tagged with a Key. The constructor fills the inner Items list directly,
 * so no change events are raised.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MivoVan.Helpers
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        public Grouping(K key, IEnumerable<T> items)
        {
            Key = key;
            foreach (var item in items)
                Items.Add(item);
        }
    }
}
