/*
 * Caches the result of an asynchronous factory and refreshes it once it is older than the stale
 * interval. Concurrent callers share one in-flight refresh task guarded by _lock, and each waits
 * only up to the refresh timeout. When that timeout expires, the caller gets the previous cached
 * value while the refresh keeps running. Dispose cancels the factory's token and blocks until a
 * pending refresh ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Web.ServerConfiguration.Utilities.Extensions;

namespace NationalInstruments.Web.ServerConfiguration.Utilities
{
    internal sealed class AsyncCache<TResult> : IDisposable
    {
        private readonly object _lock;
        private readonly TimeSpan _staleValueInterval;
        private readonly TimeSpan _valueRefreshTimeout;
        private readonly Func<CancellationToken, Task<TResult>> _taskFactory;
        private bool _disposed;
        private TResult _cachedResult;
        /// <summary>
        /// The factory always receives this cache-owned token rather than a caller's, so only
        /// Dispose can cancel the shared refresh.
        /// </summary>
        private CancellationTokenSource _refreshTaskCancellation;
        private Task<TResult> _refreshTask;
        /// <summary>
        /// This starts at MinValue so the first GetValueAsync always refreshes.
        /// </summary>
        private DateTime _lastRefreshTimestamp;

        public AsyncCache(Func<CancellationToken, Task<TResult>> taskFactory, TimeSpan staleValueInterval,
            TimeSpan valueRefreshTimeout)
        {
            _lock = new object();
            _taskFactory = taskFactory;
            _refreshTaskCancellation = new CancellationTokenSource();
            _staleValueInterval = staleValueInterval;
            _valueRefreshTimeout = valueRefreshTimeout;
            _lastRefreshTimestamp = DateTime.MinValue;
        }

        public async Task<TResult> GetValueAsync(CancellationToken token)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            // For example, with a five-minute interval and a refresh at 12:00, calls until 12:05
            // return the cached value without running the factory.
            if (DateTime.UtcNow - _lastRefreshTimestamp > _staleValueInterval)
            {
                try
                {
                    await RefreshValueAsync(token).ConfigureAwait(false);
                }
                catch (TimeoutException)
                {
                }
            }

            return _cachedResult;
        }

        private async Task RefreshValueAsync(CancellationToken token)
        {
            Task<TResult> refreshTask;

            lock (_lock)
            {
                // A faulted task is replaced so the next stale read retries it. A running or
                // completed task is reused by every caller.
                if (_refreshTask == null || _refreshTask.IsFaulted)
                    _refreshTask = _taskFactory(_refreshTaskCancellation.Token);

                refreshTask = _refreshTask;
            }

            if (!refreshTask.IsCompleted)
            {
                // A zero timeout means the caller never waits; a later call publishes the result
                // once the task has completed.
                if (_valueRefreshTimeout == TimeSpan.Zero)
                    return;

                if (_valueRefreshTimeout == TimeSpan.MaxValue)
                {
                    await refreshTask.ConfigureAwait(false);
                }
                else
                {
                    // Nothing ever completes this source, so it serves only as a timer that ends
                    // in TimeoutException or in the caller's cancellation.
                    var waitCompletionSource = new TaskCompletionSource<bool>();

                    try
                    {
                        await
                            (await
                                Task.WhenAny(refreshTask, waitCompletionSource.WaitWithTimeoutAsync(_valueRefreshTimeout, token)).ConfigureAwait(false))
                                    .ConfigureAwait(false);
                    }
                    catch (TimeoutException)
                    {
                        return;
                    }
                }
            }

            lock (_lock)
            {
                // Only a caller whose task is still current publishes the result. GetResult
                // rethrows a fault, which leaves the faulted task in place to be replaced later.
                if (_refreshTask == refreshTask)
                {
                    _cachedResult = _refreshTask.GetAwaiter().GetResult();
                    _refreshTask = null;
                    _lastRefreshTimestamp = DateTime.UtcNow;
                }
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            try
            {
                _refreshTaskCancellation.Cancel();
                // This blocks until the pending refresh ends; its cancellation or fault arrives as
                // an AggregateException and is ignored.
                _refreshTask?.Wait();
            }
            catch (AggregateException) { }

            _refreshTaskCancellation.Dispose();
            _disposed = true;
        }
    }
}
