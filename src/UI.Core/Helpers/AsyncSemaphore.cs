using System.Threading;
using System.Threading.Tasks;

namespace UI.Core.Helpers
{
    /// <summary>
    /// One holder at a time, awaited instead of blocked on.
    /// </summary>
    public sealed class AsyncSemaphore
    {
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        public Task WaitAsync(CancellationToken cancellationToken = default) => _semaphore.WaitAsync(cancellationToken);

        public void Release() => _semaphore.Release();
    }
}
