/*
 * Flags set of authentication providers read from a JSON string array, where "server" maps to
 * File; ["server","ldap"] combines to 5.
 */
using System;
using System.Runtime.Serialization;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    [Flags]
    internal enum ConfigurationSummaryEnabledProviders
    {
        None    = 0,
        [EnumMember(Value = "server")]
        File    = 1,
        [EnumMember(Value = "windows")]
        Windows = 2,
        [EnumMember(Value = "ldap")]
        Ldap    = 4,
    }
}
