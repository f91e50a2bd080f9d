/*
 * Lists the CORS modes from the summary's remote section. EnumMember gives the lowercase JSON
 * strings, and any unrecognised string becomes Invalid (0).
 */
using System.Runtime.Serialization;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    internal enum ConfigurationSummaryCors
    {
        [EnumMember(Value = "invalid")]
        Invalid = 0,
        [EnumMember(Value = "disabled")]
        Disabled = 1,
        [EnumMember(Value = "enabled")]
        Enabled = 2,
        [EnumMember(Value = "global")]
        Global = 3,
        [EnumMember(Value = "local")]
        Local = 4,
    }
}
