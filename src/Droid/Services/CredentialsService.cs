/*
 * Gives the shared credentials logic an account store built for the Android context.
 */
using MivoVan.Services;
using Xamarin.Auth;
using Xamarin.Forms;

[assembly: Dependency(typeof(MivoVan.Droid.Services.CredentialsService))]

namespace MivoVan.Droid.Services
{
	public class CredentialsService : CredentialsServiceBase
    {
        protected override AccountStore GetAccountStore()
        {
            return AccountStore.Create(Forms.Context);
        }
    }
}
