/*
 * Holds the reader-independent summary that every IConfigurationSummaryReader returns. The
 * defaults are Enabled false, State NotConfigured (0) and Uri null, and a not-configured result
 * leaves Uri null.
 */
using System.Diagnostics.CodeAnalysis;
using NationalInstruments.Web.ServerConfiguration.SharedModels;

namespace NationalInstruments.Web.ServerConfiguration.Utilities.ConfigurationSummary
{
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Enabled", Justification = "'Enabled' refers to server web service")]
    internal sealed class WebServerConfigurationSummary
    {
        public bool Enabled { get; set; }
        public ConfigurationSummaryState State { get; set; }
        public string Uri { get; set; }
    }
}
