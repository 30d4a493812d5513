/*
 * View model for the main tabbed page; adds nothing beyond BaseViewModel.
 */
using MivoVan.Models;
using MivoVan.Models.Api;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
  public class MainTabbedViewModel : BaseViewModel
  {
    #region Constructor & Destructor

    public MainTabbedViewModel() : base()
    {

    }

    #endregion

  }
}
