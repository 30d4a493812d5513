using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MivoVan.Models.Api;

namespace MivoVan.Helpers
{
    public static class SafeRunner
    {
        /// <summary>
        /// Runs an API call and turns any exception (no network, bad JSON, timeout) into a failed
        /// response, so callers only ever check IsSuccess.
        /// </summary>
        public static async Task<T> SafeApiRun<T>(Func<Task<T>> call, [CallerMemberName] string callerName = null) where T : BaseResponse, new()
        {
            try
            {
                return await call().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                App.NLogLogger.Error(ex, "Error in {0}", callerName);
                return BaseResponse.UnknownErrorResponse<T>();
            }
        }
    }
}
