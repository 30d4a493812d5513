/*
 * Runs the gold membership purchase screen. Four commands request an in-app subscription of 1, 3,
 * 6 or 12 months from the platform purchase service. On success each one saves the subscription to
 * the backend, confirms it to the user and broadcasts "IsUserGoldUpdate" through MessagingCenter,
 * while a failed purchase shows the service's error text instead. SendPurchaseResultToBackendAsync
 * maps the purchase result to a NewSubscriptionModel, saves it with the stored access token and
 * sets App.IsUserGold only when the save succeeds. The remaining commands close the modal page or
 * open the terms and privacy URLs held in app resources.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using MivoVan.Commands;
using MivoVan.Models.Api.InAppPurchase;
using MivoVan.Models.InAppPurchase;
using MivoVan.Services;
using Xamarin.Forms;

namespace MivoVan.ViewModels
{
    public class GoldMembershipViewModel : BaseViewModel
    {
        /// <summary>
        /// Set by the first close and not cleared in this class, so later close taps on the same
        /// instance return early instead of popping a second modal page.
        /// </summary>
        private bool _closingPage;
        /// <summary>
        /// Expression-bodied, so each read of the property builds a new Command.
        /// </summary>
        public ICommand CloseCommand => new Command(ExecClose);
        private async void ExecClose()
        {
            CommandInvokedLog(nameof(GoldMembershipViewModel), nameof(CloseCommand));

            if (_closingPage)
                return;
            _closingPage = true;

            await Application.Current.MainPage.Navigation.PopModalAsync();
        }

        /// <summary>
        /// The command parameter is ignored. The four purchase commands differ only in the month
        /// count and the dialog text.
        /// </summary>
        public ICommand BuyOneMonthSubscriptionCommand => new AsyncCommand(async (o) => { await ExecBuyOneMonthSubscription(); });
        private async Task ExecBuyOneMonthSubscription()
        {
            CommandInvokedLog(nameof(GoldMembershipViewModel), nameof(BuyOneMonthSubscriptionCommand));

            var inAppPurchaseService = DependencyService.Get<IInAppPurchaseService>();
            // ConfigureAwait(true) resumes on the captured context, so the dialogs and the
            // MessagingCenter send that follow run where the command started. The argument is the
            // subscription length in months, matching the dialog text.
            var result = await inAppPurchaseService.MakePurchaseGoldMembershipAsync(1).ConfigureAwait(true);
            if (result.Success)
            {
                // Awaited before the confirmation, so App.IsUserGold is already set when
                // subscribers handle the message, provided the backend save succeeded.
                await SendPurchaseResultToBackendAsync(result);
                await ShowMessageDialog("Bought", "1 month subscription", "OK");
                // The current App is the sender, so subscribers must register for App senders and
                // this exact message string.
                MessagingCenter.Send((App)Application.Current, "IsUserGoldUpdate");
            }
            else
                await ShowErrorMessageDialog(result.Error);
        }

        public ICommand BuyThreeMonthSubscriptionCommand => new AsyncCommand(async (o) => { await ExecBuyThreeMonthSubscription(); });
        private async Task ExecBuyThreeMonthSubscription()
        {
            CommandInvokedLog(nameof(GoldMembershipViewModel), nameof(BuyThreeMonthSubscriptionCommand));

            var inAppPurchaseService = DependencyService.Get<IInAppPurchaseService>();
            // Same flow as the one-month purchase, with a 3-month length.
            var result = await inAppPurchaseService.MakePurchaseGoldMembershipAsync(3).ConfigureAwait(true);
            if (result.Success)
            {
                await SendPurchaseResultToBackendAsync(result);
                await ShowMessageDialog("Bought", "3 month subscription", "OK");
                MessagingCenter.Send((App)Application.Current, "IsUserGoldUpdate");
            }
            else
                await ShowErrorMessageDialog(result.Error);
        }

        public ICommand BuySixMonthSubscriptionCommand => new AsyncCommand(async (o) => { await ExecBuySixMonthSubscription(); });
        private async Task ExecBuySixMonthSubscription()
        {
            CommandInvokedLog(nameof(GoldMembershipViewModel), nameof(BuySixMonthSubscriptionCommand));

            var inAppPurchaseService = DependencyService.Get<IInAppPurchaseService>();
            var result = await inAppPurchaseService.MakePurchaseGoldMembershipAsync(6).ConfigureAwait(true);
            if (result.Success)
            {
                await SendPurchaseResultToBackendAsync(result);
                await ShowMessageDialog("Bought", "6 month subscription", "OK");
                MessagingCenter.Send((App)Application.Current, "IsUserGoldUpdate");
            }
            else
                await ShowErrorMessageDialog(result.Error);
        }

        public ICommand BuyOneYearSubscriptionCommand => new AsyncCommand(async (o) => { await ExecBuyOneYearSubscription(); });
        private async Task ExecBuyOneYearSubscription()
        {
            CommandInvokedLog(nameof(GoldMembershipViewModel), nameof(BuyOneYearSubscriptionCommand));

            var inAppPurchaseService = DependencyService.Get<IInAppPurchaseService>();
            // 12 months, reported to the user as one year.
            var result = await inAppPurchaseService.MakePurchaseGoldMembershipAsync(12).ConfigureAwait(true);
            if (result.Success)
            {
                await SendPurchaseResultToBackendAsync(result);
                await ShowMessageDialog("Bought", "1 year subscription", "OK");
                MessagingCenter.Send((App)Application.Current, "IsUserGoldUpdate");
            }
            else
                await ShowErrorMessageDialog(result.Error);
        }

        public ICommand TermsOfUseCommand => new Command(() => { ExecTermsOfUseCommand(); });
        private void ExecTermsOfUseCommand()
        {
            CommandInvokedLog(nameof(GoldMembershipViewModel), nameof(TermsOfUseCommand));
            // new Uri throws UriFormatException if the resource string is not an absolute URI.
            Device.OpenUri(new Uri(AppResources.GetString("UrlTermsOfUse")));
        }

        public ICommand PrivacyPolicyCommand => new Command(() => { ExecPrivacyPolicyCommand(); });

        private void ExecPrivacyPolicyCommand()
        {
            CommandInvokedLog(nameof(GoldMembershipViewModel), nameof(PrivacyPolicyCommand));
            Device.OpenUri(new Uri(AppResources.GetString("UrlPrivacyPolicy")));
        }

        private async Task SendPurchaseResultToBackendAsync(MivoVanInAppPurchaseSubscriptionResult purchaseResult)
        {
            // Both services are resolved on each call through DependencyService, so they must be
            // registered before a purchase completes.
            var mivoVanApi = DependencyService.Get<MivoVanApiProxyInAppPurchase>();
            var credentials = DependencyService.Get<ICredentialsService>();
            var subscription = GetSubscriptionModelFromPurchaseResult(purchaseResult);
            var response = await mivoVanApi.SaveSubscriptionAsync(credentials.AccessToken, subscription);
            // On failure App.IsUserGold keeps its previous value, and nothing is returned to the
            // caller.
            if (response.IsSuccess == false)
                await ShowErrorMessageDialog("Something went wrong please contact us about this!");
            else
                App.IsUserGold = true;
        }

        /// <summary>
        /// Sets IsPayed to true without checking, because its only caller runs after a successful
        /// purchase. The product, the token and the UTC start and end are copied unchanged.
        /// </summary>
        private static NewSubscriptionModel GetSubscriptionModelFromPurchaseResult(MivoVanInAppPurchaseSubscriptionResult purchaseResult)
        {
            var subscription = new NewSubscriptionModel
            {
                ProductId = purchaseResult.ProductId,
                PurchaseToken = purchaseResult.PurchaseToken,
                IsPayed = true,
                SubscriptionStartUtc = purchaseResult.SubscriptionStartUtc,
                SubscriptionEndUtc = purchaseResult.SubscriptionEndUtc
            };
            return subscription;
        }

    }
}
