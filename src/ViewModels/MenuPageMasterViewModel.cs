/*
 * Supplies the side menu's commands. The page commands go through PushPage or PushModal. PushPage
 * closes the menu with MenuPageItemSelected, pops to the root, then pushes the page. PushModal
 * pushes its page without closing the menu or popping. Log out closes the menu and broadcasts
 * AuthLogOutMessage for subscribers to handle. Both helpers share the IsBusy flag, which blocks
 * overlapping navigation.
 */
using System;
using System.Windows.Input;
using MivoVan.Views;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
	public class MenuPageMasterViewModel : BaseViewModel
	{
    #region Constructor & Destructor
    public MenuPageMasterViewModel() : base()
		{
      
		}
    #endregion

    #region Commands
    /// <summary>
    /// Each read of a command property returns a new Command instance.
    /// </summary>
    public ICommand CloseMenuCommand
    {
      get
      {
        return new Command(() =>
        {
          MessagingCenter.Send(this, "MenuPageItemSelected");
        });
      }
    }

    public ICommand AccountCommand
    {
      get
      {
        return new Command(() =>
        {
          PushPage<ProfileEditPage>();
        });
      }
    }

    public ICommand GoldCommand
    {
      get
      {
        return new Command(() =>
        {
          PushModal<GoldMembershipPage>();
        });
      }
    }

    public ICommand ShoutOutCommand
    {
      get
      {
        return new Command(() =>
        {
          PushPage<ShoutOutPage>();
        });
      }
    }

    public ICommand SettingsCommand
    {
      get
      {
        return new Command(() =>
        {
          PushPage<SettingsPage>();
        });
      }
    }

    public ICommand AboutCommand
    {
      get
      {
        return new Command(() =>
        {
          PushPage<AboutTabbedPage>();
        });
      }
    }

    public ICommand LogOutCommand
    {
      get
      {
        return new Command(() =>
        {
          MessagingCenter.Send(this, "MenuPageItemSelected");
          MessagingCenter.Send<BaseViewModel>(this, "AuthLogOutMessage");
        });
      }
    }
    #endregion

    #region Private Helpers
    private async void PushPage<TPage>() where TPage : Page, new()
    {
      CommandInvokedLog(nameof(MenuPageMasterViewModel), nameof(PushPage));

      // While a navigation is in progress, further taps are dropped instead of queued.
      if (IsBusy) return;
      IsBusy = true;
      MessagingCenter.Send(this, "MenuPageItemSelected");

      TPage page = new TPage()
      {
        BackgroundColor = Color.Transparent
      };

      // Popping to root first keeps menu pages from stacking on top of each other. NavigateAsync
      // receives false here and true in PushModal.
      await PopToRootAsync();
      await NavigateAsync(false, page);

      // IsBusy is cleared only after both awaited navigation calls have finished.
      IsBusy = false;
    }

    private async void PushModal<TPage>() where TPage : Page, new()
    {
      CommandInvokedLog(nameof(MenuPageMasterViewModel), nameof(PushModal));

      if (IsBusy) return;
      IsBusy = true;

      TPage page = new TPage()
      {
        BackgroundColor = Color.Transparent
      };

      // No MenuPageItemSelected is sent here, so the menu stays as it was beneath the modal.
      await NavigateAsync(true, page);

      IsBusy = false;
    }
    #endregion
  }
}
