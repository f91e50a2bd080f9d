using System;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using NationalInstruments.Web.ServerConfiguration.SharedModels;
using NationalInstruments.Web.ServerConfiguration.Utilities.ConfigurationSummary;

namespace NationalInstruments.Web.ServerConfiguration.Utilities
{
    public interface IWebServerLinkGenerator
    {
        /// <summary>
        /// Get the web server's base URI.
        /// </summary>
        /// <returns>
        /// Base URI of web server or null if the URI cannot be determined.
        /// </returns>
        Task<string> GetWebServerBaseUriAsync();
        /// <summary>
        /// Get the web server's base URI possibly cancellable using a <see cref="CancellationToken"/>.
        /// </summary>
        /// <param name="token">
        /// User defined <see cref="CancellationToken"/> token. Useful when your method returns based on user input, and
        /// does not care about the result any more.
        /// </param>
        /// <returns>
        /// Base URI of web server or null if the URI cannot be determined.
        /// </returns>
        Task<string> GetWebServerBaseUriAsync(CancellationToken token);
    }

    // Helper class that reads the web server configuration summary and provides the web server's base URI.
    public sealed class WebServerLinkGenerator : IDisposable, IWebServerLinkGenerator
    {
        // Default stale value refresh interval in minutes.
        public const int DefaultStaleValueIntervalMinutes = 5;
        // Default value refresh timeout in seconds.
        public const int DefaultValueRefreshTimeoutSeconds = 5;

        /// <summary>
        /// Refreshes values older than 5 minutes and waits up to 5 seconds for a refresh.
        /// </summary>
        public WebServerLinkGenerator() : this(TimeSpan.FromMinutes(DefaultStaleValueIntervalMinutes), 
            TimeSpan.FromSeconds(DefaultValueRefreshTimeoutSeconds))
        {
        }

        public WebServerLinkGenerator(int staleValueIntervalSeconds) : this(TimeSpan.FromSeconds(staleValueIntervalSeconds), 
            TimeSpan.FromSeconds(DefaultValueRefreshTimeoutSeconds))
        {
        }

        public WebServerLinkGenerator(TimeSpan staleValueInterval) : this(staleValueInterval, 
            TimeSpan.FromSeconds(DefaultValueRefreshTimeoutSeconds))
        {
        }

        /// <summary>
        /// A zero refresh timeout never waits for a refresh, and TimeSpan.MaxValue waits without
        /// limit.
        /// </summary>
        public WebServerLinkGenerator(TimeSpan staleValueInterval, TimeSpan valueRefreshTimeout)
        {
            _cache = new AsyncCache<WebServerConfigurationSummary>(ReadSummaryAsync, staleValueInterval,
                valueRefreshTimeout);
        }

        /// <summary>
        /// Get the web server's base URI.
        /// </summary>
        /// <returns>
        /// Base URI of web server or null if the URI cannot be determined.
        /// </returns>
        public Task<string> GetWebServerBaseUriAsync()
        {
            return GetWebServerBaseUriAsync(CancellationToken.None);
        }

        /// <summary>
        /// Get the web server's base URI possibly cancellable using a <see cref="CancellationToken"/>.
        /// </summary>
        /// <param name="token">
        /// User defined <see cref="CancellationToken"/> token. Useful when your method returns based on user input, and
        /// does not care about the result any more.
        /// </param>
        /// <returns>
        /// Base URI of web server or null if the URI cannot be determined.
        /// </returns>
        public async Task<string> GetWebServerBaseUriAsync(CancellationToken token)
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            try
            {
                // A slow refresh returns the last cached summary, which is null until the first
                // read completes.
                var configurationSummary = await _cache.GetValueAsync(token).ConfigureAwait(false);
                return configurationSummary?.Uri;
            }
            catch (Exception e) when (e is IOException || e is PlatformNotSupportedException)
            {
                // IOException covers file, command and registry read failures. Caller cancellation
                // still propagates.
                return null;
            }
        }

        /// <summary>
        /// Settings are looked up again on every refresh, so registry changes apply at the next
        /// refresh. The key can be disposed here because the readers keep only the path.
        /// </summary>
        private Task<WebServerConfigurationSummary> ReadSummaryAsync(CancellationToken token)
        {
            using (var globalSettings = new SharedModels.GlobalServerConfiguration())
            {
                return ConfigurationSummaryReaderFactory.CreateReader(globalSettings).ReadConfigurationSummaryAsync(token);
            }
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // Blocks until any running refresh ends.
            _cache.Dispose();
            _disposed = true;
        }

        private readonly AsyncCache<WebServerConfigurationSummary> _cache;
        private bool _disposed;
    }
}
