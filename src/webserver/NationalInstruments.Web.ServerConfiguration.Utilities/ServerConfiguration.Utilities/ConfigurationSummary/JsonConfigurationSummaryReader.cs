/*
 * Obtains the configuration summary by reading summary.json from the configured directory and
 * deserializing it with Json.NET. A missing file is reported as NotConfigured. Security, access
 * and JSON errors are wrapped in IOException, so callers handle one exception type. Only Enabled,
 * State and Uri are copied into the returned summary.
 */
using System;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NationalInstruments.Web.ServerConfiguration.SharedModels;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.ConfigurationSummary
{
    /// <summary>
    /// Retrieve configuration summary by parsing the web server configuration summary file.
    /// This is preferable because it avoids starting a subprocess.
    /// </summary>
    internal class JsonConfigurationSummaryReader : IConfigurationSummaryReader
    {
        public JsonConfigurationSummaryReader(string configurationPath)
        {
            if (configurationPath == null)
                throw new ArgumentNullException(nameof(configurationPath));
            if (String.IsNullOrWhiteSpace(configurationPath))
                throw new ArgumentException("Path cannot be empty", nameof(configurationPath));

            // The path is combined once here; every later read uses the same file.
            _summaryFilePath = Path.Combine(configurationPath, JsonConfigurationSummary.SummaryFileName);
        }

        public async Task<WebServerConfigurationSummary> ReadConfigurationSummaryAsync(CancellationToken token)
        {
            try
            {
                var summaryFileData = await ReadSummaryFileAsync().ConfigureAwait(false);
                // The file is read in full before cancellation is checked, so a cancelled read
                // still completes and its result is then discarded.
                token.ThrowIfCancellationRequested();
                var webServerSummary = JsonConvert.DeserializeObject<JsonConfigurationSummary>(summaryFileData);
                return new WebServerConfigurationSummary
                {
                    Enabled = webServerSummary.Server?.IsEnabled ?? false,
                    State = webServerSummary.State,
                    Uri = webServerSummary.Uri
                };
            }
            catch (FileNotFoundException)
            {
                // Only an absent file counts as not configured; other I/O failures propagate
                // unchanged.
                return new WebServerConfigurationSummary {State = ConfigurationSummaryState.NotConfigured};
            }
            catch (Exception e) when (e is SecurityException || e is UnauthorizedAccessException || e is JsonException)
            {
                throw new IOException("Error reading web server configuration summary file.", e);
            }
        }

        /// <summary>
        /// This method is virtual so the file read can be substituted.
        /// </summary>
        protected virtual async Task<string> ReadSummaryFileAsync()
        {
            // Other readers may share the file, and the stream uses asynchronous I/O.
            using (var stream = new FileStream(_summaryFilePath, FileMode.Open, FileAccess.Read, FileShare.Read, _bufferSize, true))
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8, false, _bufferSize, true))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        private const int _bufferSize = 4096;
        private readonly string _summaryFilePath;
    }
}
