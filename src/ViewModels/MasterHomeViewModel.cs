/*
 * Tracks whether the master-detail menu is shown, and hides it whenever the menu view model sends
 * MenuPageItemSelected.
 */
using System;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
	public class MasterHomeViewModel : BaseViewModel
	{
    #region Constructor & Destructor
    public MasterHomeViewModel() : base()
		{
			MessagingCenter.Subscribe<MenuPageMasterViewModel>(this, "MenuPageItemSelected", (x) => 
			{
				IsPresented = false;
			});
		}
		#endregion

		#region Properties
    private bool _isPresented;
    public bool IsPresented
    {
      get { return _isPresented; }

      set
      {
        // There is no equality check, so every assignment raises PropertyChanged, even when the
        // value is unchanged.
        _isPresented = value;
        OnPropertyChanged();
      }
    }
    #endregion
  }
}
