/*
 * Exposes one command that reads the terms-of-use address from the app resources and passes it to
 * Device.OpenUri.
 */
using System;
using System.Text;
using System.Windows.Input;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class TermsOfServiceViewModel : BaseViewModel
    {
        public TermsOfServiceViewModel()
        {
            OpenTermsOfService = new Command(() =>
            {

                CommandInvokedLog(nameof(TermsOfServiceViewModel), nameof(OpenTermsOfService));

				Device.OpenUri(new Uri(AppResources.GetString("UrlTermsOfUse")));

            });
        }

        /// <summary>
        /// Get-only and set once in the constructor, so every read returns the same command.
        /// </summary>
        public ICommand OpenTermsOfService { get; }
    }
}
