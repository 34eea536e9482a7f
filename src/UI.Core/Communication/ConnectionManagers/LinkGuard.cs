/*
 * Ties a link to a semaphore slot and gives the slot back once, through Dispose or the finalizer;
 * it releases the semaphore it is handed but never waits on it. ResultExt turns a Maybe into an
 * already completed Result task, failing with the given message when there is no value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Configurator.Shared.Functional;
using SerialPortWrapper;
using UI.Core.Helpers;

namespace UI.Core.Communication.ConnectionManagers
{
    public sealed class LinkGuard : IDisposable
    {
        private AsyncSemaphore? _semaphore;
        private ILink? _link;

        public LinkGuard(AsyncSemaphore semaphore, ILink link)
        {
            _semaphore = semaphore;
            _link = link;
        }

        public ILink? Link => _link;

        // Corner case where user didn't call - dispose
        ~LinkGuard() => Release();

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Release();
        }

        private void Release()
        {
            Interlocked.Exchange(ref _link, null);
            // Exchange swaps in null atomically, so only the first call sees the semaphore and
            // releases it; later calls get null and skip Release, and Link reads null afterwards.
            Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }

    public static class ResultExt
    {
        public static async Task<Result<T>> ToTaskResult<T>(this Maybe<T> maybe, string errorMessage)
            where T : class
        {
            if (maybe.HasNoValue)
            {
                return await Task.FromResult(Result.Fail<T>(errorMessage));
            }
            
            return await Task.FromResult(Result.Ok(maybe.Value));
        }
    }
}
