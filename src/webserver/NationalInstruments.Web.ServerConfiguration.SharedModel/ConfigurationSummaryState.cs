/*
 * Defines the web server configuration states. The JSON converter uses the EnumMember strings, so
 * "not configured" maps to NotConfigured, and an unknown string also gives NotConfigured (0).
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    // Configuration states of the web server.
    internal enum ConfigurationSummaryState
    {
        [EnumMember(Value = "not configured")]
        NotConfigured = 0,
        [EnumMember(Value = "configured")]
        Configured    = 1,
        [EnumMember(Value = "errors")]
        HasErrors     = 2
    }
}
