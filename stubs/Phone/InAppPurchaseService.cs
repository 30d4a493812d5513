// This host's in-app purchase service: the store's product ids of the Gold memberships and the
// Shout-outs. Purchases go through Plugin.InAppBilling (a stand-in here that answers unpaid).
using MivoVan.Droid;
using MivoVan.Services;

[assembly: Xamarin.Forms.Dependency(typeof(InAppPurchaseService))]

namespace MivoVan.Droid
{
    public class InAppPurchaseService : InAppPurchaseServiceBase
    {
        protected override string GoldMembershipSku => "gold_membership_1_month";
        protected override string GoldMembershipSku3 => "gold_membership_3_months";
        protected override string GoldMembershipSku6 => "gold_membership_6_months";
        protected override string GoldMembershipSku12 => "gold_membership_12_months";
        protected override string ShoutOutSku1 => "shout_out_5_miles";
        protected override string ShoutOutSku2 => "shout_out_10_miles";
        protected override string ShoutOutSku3 => "shout_out_20_miles";
    }
}
