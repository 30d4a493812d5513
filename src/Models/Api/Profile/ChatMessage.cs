using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace MivoVan.Models.Api.Profile
{
    /// <summary>
    /// One chat bubble (or a room's last message). DateTime is local time. For a location
    /// message, Message holds "latitude longitude" in invariant culture and Location is read from
    /// it.
    /// </summary>
    public class ChatMessage : INotifyPropertyChanged
    {
        string _message;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }

        public DateTime DateTime { get; set; }

        public string Date => DateTime.ToString("d", CultureInfo.CurrentCulture);

        public string Time => DateTime.ToString("HH:mm", CultureInfo.CurrentCulture);

        public string Message
        {
            get => _message;
            set
            {
                if (_message == value)
                    return;

                _message = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Location));
            }
        }

        public ChatMessageType Type { get; set; }

        public SimpleUserModel User { get; set; }

        public Guid ReceiverGuid { get; set; }

        public bool IsShout { get; set; }

        /// <summary>
        /// Set by the cell while the bubble is on screen.
        /// </summary>
        public bool IsVisible { get; set; }

        /// <summary>
        /// Null when Message is not a "latitude longitude" pair.
        /// </summary>
        public MivoVan.Models.Location Location
        {
            get
            {
                var parts = _message?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                if (parts?.Length == 2
                    && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                    && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                    return new MivoVan.Models.Location(latitude, longitude);

                return null;
            }
        }

        void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
