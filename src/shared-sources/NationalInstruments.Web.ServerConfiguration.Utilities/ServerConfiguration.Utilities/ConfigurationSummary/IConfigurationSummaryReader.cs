/*
 * Defines the contract for asynchronously obtaining a web server configuration summary, which the
 * file, command-line and fallback readers implement.
 */
using System.Threading;
using System.Threading.Tasks;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.ConfigurationSummary
{
    internal interface IConfigurationSummaryReader
    {
        Task<WebServerConfigurationSummary> ReadConfigurationSummaryAsync(CancellationToken token);
    }
}
