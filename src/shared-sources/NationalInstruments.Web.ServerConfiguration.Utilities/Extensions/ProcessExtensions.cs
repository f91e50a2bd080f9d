using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.Extensions
{
    internal static class ProcessExtensions
    {
        /// <summary>
        /// Start a process and return a task that can be awaited until it finishes.
        /// If the process does not end within the allowed timeout it will be killed.
        /// </summary>
        /// <remarks>
        /// ALERT: This is the recommended approach for running a process and waiting until it finishes without blocking.
        /// Please do not attempt to hand-roll these or use the process' WaitForExit method.
        /// </remarks>
        public static async Task RunAsync(this Process process, TimeSpan timeout, CancellationToken token)
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            // Exited is raised only when EnableRaisingEvents is set, and it is set before Start,
            // so a process that exits immediately still completes the task.
            process.EnableRaisingEvents = true;
            EventHandler exited = (s, e) => taskCompletionSource.TrySetResult(true);
            process.Exited += exited;

            try
            {
                process.Start();
                try
                {
                    await taskCompletionSource.WaitWithTimeoutAsync(timeout, token).ConfigureAwait(false);
                }
                catch
                {
                    try
                    {
                        // Reached on timeout, on cancellation or on any wait failure. The process
                        // is killed so it does not outlive the wait, and the original exception is
                        // rethrown.
                        process.Kill();
                    }
                    catch (InvalidOperationException) // Already exited
                    {
                    }
                    catch (System.ComponentModel.Win32Exception) // Native error
                    {
                    }
                    throw;
                }
            }
            finally
            {
                // Unsubscribing keeps the process from holding the completion source after the
                // wait, whether it succeeded or failed.
                process.Exited -= exited;
            }
        }
    }
}
