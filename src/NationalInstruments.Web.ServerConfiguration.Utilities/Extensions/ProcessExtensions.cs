using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Web.ServerConfiguration.Utilties.Extensions
{
    /// <summary>
    /// Encapsulates extensions to the <see cref="Process"/> type.
    /// </summary>
    internal static class ProcessExtensions
    {
        /// <summary>
        /// Initializes the associated process and waits up to the <paramref name="timeoutMilliseconds"/> for the process
        /// to exit.
        /// </summary>
        /// <exception cref="TimeoutException">
        /// Thrown if the process did not exit within the <paramref name="timeoutMilliseconds"/>.
        /// </exception>
        internal static async Task WaitForExitAsync(this Process process, int timeoutMilliseconds)
        {
            try
            {
                var taskCompletion = new TaskCompletionSource<object>();

                // The timeout clock starts before Start, so it includes the time taken to launch
                // the process.
                using (var timeoutSource = new CancellationTokenSource(timeoutMilliseconds))
                {
                    var timeoutToken = timeoutSource.Token;

                    // TrySetCanceled and TrySetResult make whichever of exit or timeout comes
                    // second a no-op.
                    using (timeoutToken.Register(() => taskCompletion.TrySetCanceled(timeoutToken), false))
                    {
                        // Exited only fires when EnableRaisingEvents is true; setting it before
                        // Start means a process that exits at once still completes the task.
                        process.EnableRaisingEvents = true;
                        process.Exited += (s, e) => taskCompletion.TrySetResult(null);

                        process.Start();
                        await taskCompletion.Task.ConfigureAwait(false);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from the timeout is reported as TimeoutException; the process is
                // not killed and keeps running.
                throw new TimeoutException();
            }
        }
    }
}
