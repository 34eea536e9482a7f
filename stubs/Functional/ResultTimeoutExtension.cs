// Stand-in for Configurator.Shared.Functional (outside library): runs a read with a time limit.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Configurator.Shared.Functional
{
    public static class ResultTimeoutExtension
    {
        public static async Task<Maybe<T>> ExecuteWithTimeout<T>(Func<CancellationToken, Task<Maybe<T>>> func, int timeout, string error, CancellationToken cancellationToken)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);
            try
            {
                return await func(cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return default;
            }
        }

        public static async Task<Result<T>> ExecuteWithTimeout<T>(Func<CancellationToken, Task<Result<T>>> func, int timeout, string error, CancellationToken cancellationToken)
        {
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.CancelAfter(timeout);
            try
            {
                return await func(cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return Result.Fail<T>(error);
            }
        }
    }
}
