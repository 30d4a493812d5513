using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MivoVan.Helpers
{
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged for the property, and also for
        /// dependentPropertyName when one is given (a property derived from this one).
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, string dependentPropertyName = null, [CallerMemberName] string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            OnPropertyChanged(propertyName);

            if (dependentPropertyName != null)
                OnPropertyChanged(dependentPropertyName);

            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
