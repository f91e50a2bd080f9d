/*
 * Obtains the web server configuration summary by running an external configuration command and
 * parsing its standard output as YAML. ReadConfigurationSummaryAsync calls
 * ExecuteWebServerConfigCommandAsync, which starts the process through RunAsync with a ten-minute
 * limit and reads its output while it waits. The text then goes to ParseSummaryCommandOutput. A
 * timeout yields null output, which is reported as NotConfigured, while launch errors and YAML
 * errors surface as IOException. Enum fields use a tolerant converter, so an unknown state string
 * becomes the enum's zero member instead of failing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NationalInstruments.Web.ServerConfiguration.SharedModels;
using NationalInstruments.Web.ServerConfiguration.Utilities.Extensions;
using YamlDotNet.Core;
using YamlDotNet.Core.Events;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.ConfigurationSummary
{
    /// <summary>
    /// Retrieve configuration summary by running the web server configuration application (CLI) and reading its output.
    /// </summary>
    internal class CommandLineConfigurationSummaryReader : IConfigurationSummaryReader
    {
        /// <summary>
        /// Null and blank paths are rejected separately: null gives ArgumentNullException and
        /// whitespace-only text gives ArgumentException.
        /// </summary>
        public CommandLineConfigurationSummaryReader(string configurationAppPath)
        {
            if (configurationAppPath == null)
                throw new ArgumentNullException(nameof(configurationAppPath));
            if (String.IsNullOrWhiteSpace(configurationAppPath))
                throw new ArgumentException("Path cannot be empty", nameof(configurationAppPath));

            _configurationAppPath = configurationAppPath;
        }

        public async Task<WebServerConfigurationSummary> ReadConfigurationSummaryAsync(CancellationToken token)
        {
            YamlWebServerSummary summary = null;
            try
            {
                var summaryCommandOutput = await ExecuteWebServerConfigCommandAsync(token).ConfigureAwait(false);
                // The command may finish after the caller has cancelled, so cancellation is
                // checked again before parsing.
                token.ThrowIfCancellationRequested();

                if (summaryCommandOutput != null)
                {
                    summary = ParseSummaryCommandOutput(summaryCommandOutput);
                }
            }
            catch (Exception e) when (e is Win32Exception || e is YamlException)
            {
                // Win32Exception comes from a failed launch and YamlException from bad output;
                // both are wrapped, so callers handle a single IOException type.
                throw new IOException("Error calling web server configuration command.", e);
            }

            // The summary is null after a timeout, or when the deserializer produced no object
            // from the output.
            if (summary == null)
                return new WebServerConfigurationSummary {State = ConfigurationSummaryState.NotConfigured};

            // A missing server section gives Enabled false.
            return new WebServerConfigurationSummary
            {
                Enabled = summary.Server?.Enabled ?? false,
                State = summary.State,
                Uri = summary.Uri
            };
        }

        private Process BuildWebServerConfigProcess()
        {
            return new Process
            {
                StartInfo = new ProcessStartInfo(_configurationAppPath)
                {
                    Arguments = WebServerConfigurationSummaryArgs,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    UseShellExecute = false
                }
            };
        }

        /// <summary>
        /// This method is virtual so the process run can be substituted. It returns the full
        /// standard output, or null when the run hit its time limit; caller cancellation is not
        /// caught.
        /// </summary>
        protected virtual async Task<string> ExecuteWebServerConfigCommandAsync(CancellationToken token)
        {
            using (var process = BuildWebServerConfigProcess())
            {
                // RunAsync starts the process before its first await, so a launch failure leaves
                // this task already faulted.
                var processTask = process.RunAsync(WebServerConfigurationTimeout, token);
                // Awaiting the faulted task rethrows the launch error before StandardOutput is
                // touched, because that stream exists only after a successful start.
                if (processTask.IsFaulted)
                    await processTask.ConfigureAwait(false);
                var outputReader = process.StandardOutput;

                try
                {
                    // Output is read at the same time as the wait, so the redirected pipe keeps
                    // draining while the process runs.
                    var readOutputTask = outputReader.ReadToEndAsync();

                    await
                       Task.WhenAll(processTask, readOutputTask).ConfigureAwait(false);

                    return readOutputTask.Result;
                }
                catch (TimeoutException)
                {
                    // RunAsync has already tried to kill the process, and the timeout is reported
                    // as no output rather than as an error.
                    return null;
                }
            }
        }

        private YamlWebServerSummary ParseSummaryCommandOutput(string summaryCommandOutput)
        {
            // Camel-case naming maps keys such as state and uri. Unmatched keys are ignored, so
            // extra fields in the output do not fail parsing.
            var deserializer = new DeserializerBuilder()
                .WithNamingConvention(new CamelCaseNamingConvention())
                .WithTypeConverter(new PotentiallyInvalidStringToEnumYamlTypeConverter())
                .IgnoreUnmatchedProperties()
                .Build();

            return deserializer.Deserialize<YamlWebServerSummary>(summaryCommandOutput);
        }

        private class YamlWebServerSummary
        {
            public class ServerModel
            {
                public bool Enabled { get; set; }
            }

            public ConfigurationSummaryState State { get; set; }
            public ServerModel Server { get; set; }
            public string Uri { get; set; }
        }

        // Converts a string value to an enum of the specified type, or the enum's default value if the value does not
        // represent a valid member of that enum.
        private class PotentiallyInvalidStringToEnumYamlTypeConverter : IYamlTypeConverter
        {
            public bool Accepts(Type type)
            {
                return (Nullable.GetUnderlyingType(type) ?? type).IsEnum;
            }

            public object ReadYaml(IParser parser, Type type)
            {
                // Allow consumes the current event only when it is a scalar. A mapping or sequence
                // in an enum position gives null, which becomes a YamlException and later an
                // IOException.
                var scalar = parser.Allow<Scalar>();
                if (scalar == null)
                {
                    throw new YamlException("Expected scalar for enum deserialization");
                }

                if (scalar.Value == null)
                {
                    return null;
                }

                try
                {
                    // Parse matches member names case-insensitively, not EnumMember strings. For
                    // example, configured gives Configured (1), while errors is not a member name
                    // and falls through to NotConfigured (0).
                    return Enum.Parse(type, scalar.Value, ignoreCase: true);
                }
                catch (ArgumentException)
                {
                    // Any unparsable text, including an empty value, yields the member with value
                    // 0.
                    return Enum.ToObject(type, 0);
                }
            }

            public void WriteYaml(IEmitter emitter, object value, Type type)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This is the upper bound on one run of the configuration command before it is killed.
        /// </summary>
        private static readonly TimeSpan WebServerConfigurationTimeout = TimeSpan.FromMinutes(10);
        private const string WebServerConfigurationSummaryArgs = "summary status -s";
        private readonly string _configurationAppPath;
    }
}
