/*
 * Exposes two commands that each log their invocation and then open a web address with
 * Device.OpenUri, reading the address from app resources by key, one for the home page and one for
 * the privacy policy.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using MivoVan.Helpers;
using MivoVan.Services;
using System.Resources;

namespace MivoVan.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public ICommand OpenWebCommand { get; }
        public ICommand OpenPrivacyPolicyCommand { get; }

       public AboutViewModel()
       {
            OpenWebCommand = new Command(() => {
                CommandInvokedLog(nameof(AboutViewModel), "OpenWebCommand");
                // If the looked-up string is null or not a valid absolute URI, the Uri constructor
                // throws inside the command handler.
                Device.OpenUri(new Uri(AppResources.GetString("UrlHome")));
            });
            OpenPrivacyPolicyCommand = new Command(() =>
            {
                CommandInvokedLog(nameof(AboutViewModel), "OpenPrivacyPolicyCommand");
                Device.OpenUri(new Uri(AppResources.GetString("UrlPrivacyPolicy")));
            });
       }
    }
}
