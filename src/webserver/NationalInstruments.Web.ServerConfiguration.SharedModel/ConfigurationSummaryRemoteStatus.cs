/*
 * Lists the remote-access levels. The JSON strings differ from the member names: "public" is
 * RemoteIncludingPublic and "remote" is RemoteNonPublic, while unknown strings become Invalid.
 */
using System.Runtime.Serialization;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    internal enum ConfigurationSummaryRemoteStatus
    {
        [EnumMember(Value = "invalid")]
        Invalid              = 0,
        [EnumMember(Value = "public")]
        RemoteIncludingPublic = 1,
        [EnumMember(Value = "remote")]
        RemoteNonPublic       = 2,
        [EnumMember(Value = "local")]
        LocalOnly            = 3
    }
}
