/*
 * Holds three user slots for one row of users, each either a HomePageUserViewModel or null. Every
 * assignment raises a change event, even when the value is the same.
 */
using MivoVan.Models;

namespace MivoVan.ViewModels
{
    public class UsersTemplateViewModel : BaseViewModel
    {
        /// <summary>
        /// Assigning null matches the fields' default values; going through the setters also raises
        /// the change event for each slot.
        /// </summary>
        public UsersTemplateViewModel()
        {
            User1 = null;
            User2 = null;
            User3 = null;
        }

        /// <summary>
        /// Slots 2 and 3 may stay null when a row has fewer than three users.
        /// </summary>
        private HomePageUserViewModel _user1;

        public HomePageUserViewModel User1
        {
            get => _user1;
            set
            {
                _user1 = value;
                OnPropertyChanged();
            }
        }

        private HomePageUserViewModel _user2;

        public HomePageUserViewModel User2
        {
            get => _user2;
            set
            {
                _user2 = value;
                OnPropertyChanged();
            }
        }

        private HomePageUserViewModel _user3;

        public HomePageUserViewModel User3
        {
            get => _user3;
            set
            {
                _user3 = value;
                OnPropertyChanged();
            }
        }
    }
}
