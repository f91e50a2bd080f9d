/*
 * Waits for a TaskCompletionSource's task while honouring both a caller token and a timeout, by
 * registering callbacks that cancel the source when either one fires. Cancelling the source is
 * permanent, so the source should be used for one wait only. A cancellation that did not come from
 * the caller's token surfaces as TimeoutException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.Extensions
{
    internal static class TaskCompletionSourceExtensions
    {
        public static async Task<TResult> WaitWithTimeoutAsync<TResult>(this TaskCompletionSource<TResult> completionSource,
            TimeSpan timeout, CancellationToken token)
        {
            try
            {
                using (var timeoutSource = new CancellationTokenSource(timeout))
                {
                    var timeoutToken = timeoutSource.Token;
                    using (token.Register(() => completionSource.TrySetCanceled(token), false))
                    {
                        using (timeoutToken.Register(() => completionSource.TrySetCanceled(timeoutToken), false))
                        {
                            return await completionSource.Task.ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                // Reached when the timeout fired, or when the source was cancelled some other way
                // while the caller's token stayed uncancelled.
                throw new TimeoutException();
            }
        }
    }
}
