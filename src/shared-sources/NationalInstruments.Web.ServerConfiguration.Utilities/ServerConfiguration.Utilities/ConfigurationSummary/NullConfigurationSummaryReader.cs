/*
 * Fallback reader that reports NotConfigured without doing any I/O; the factory returns it when no
 * usable summary-file or command path is set. The token is ignored and the returned task is
 * already complete.
 */
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Web.ServerConfiguration.SharedModels;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.ConfigurationSummary
{
    internal sealed class NullConfigurationSummaryReader : IConfigurationSummaryReader
    {
        public Task<WebServerConfigurationSummary> ReadConfigurationSummaryAsync(CancellationToken token)
        {
            return Task.FromResult(new WebServerConfigurationSummary
            {
                State = ConfigurationSummaryState.NotConfigured
            });
        }
    }
}
