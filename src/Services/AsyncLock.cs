using System;
using System.Threading;
using System.Threading.Tasks;

namespace MivoVan.Services
{
    /// <summary>
    /// A lock that can be awaited: one holder at a time, released by disposing what LockAsync
    /// returns.
    /// </summary>
    public class AsyncLock
    {
        readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> LockAsync()
        {
            await _semaphore.WaitAsync().ConfigureAwait(false);
            return new Releaser(_semaphore);
        }

        sealed class Releaser : IDisposable
        {
            SemaphoreSlim _semaphore;

            public Releaser(SemaphoreSlim semaphore) => _semaphore = semaphore;

            public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }
}
