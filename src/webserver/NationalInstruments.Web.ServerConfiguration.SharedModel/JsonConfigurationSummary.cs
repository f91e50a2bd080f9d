/*
 * Json.NET model of the web server summary file. Enum properties use converters that turn unknown
 * strings into the zero member, and providers are read from a string array into a flags value. The
 * nested sections are get-only and pre-created, so Json.NET fills the existing objects, and an
 * absent section leaves its defaults rather than null.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    internal sealed class JsonConfigurationSummary
    {
        /// <summary>
        /// The reader appends this file name to the configuration directory taken from the
        /// registry.
        /// </summary>
        public const string SummaryFileName = "summary.json";

        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "ServerConfiguration.SharedModels.JsonConfigurationSummary.HttpsModel.Port", Justification = "This property only refers to the HTTP(S) port.")]
        public class HttpsModel
        {
            [JsonProperty("enabled")]
            public bool IsEnabled { get; set; }

            [JsonProperty("port")]
            public int Port { get; set; }
        }

        public class ServerModel
        {
            [JsonProperty("enabled")]
            public bool IsEnabled { get; set; }
        }

        public class RemoteModel
        {
            [JsonProperty("status")]
            [JsonConverter(typeof(PotentiallyInvalidStringEnumConverter))]
            public ConfigurationSummaryRemoteStatus Status { get; set; }

            [JsonProperty("cors")]
            [JsonConverter(typeof(PotentiallyInvalidStringEnumConverter))]
            public ConfigurationSummaryCors CorsMode { get; set; }
        }

        public class AuthenticationModel
        {
            /// <summary>
            /// A JSON array such as ["windows","ldap"] becomes Windows | Ldap = 6.
            /// </summary>
            [JsonProperty("providers")]
            [JsonConverter(typeof(StringArrayEnumConverter))]
            public ConfigurationSummaryEnabledProviders EnabledProviders { get; set; }
        }

        /// <summary>
        /// An unknown string gives NotConfigured, but a JSON null still throws, because the
        /// converter rethrows on null tokens for this non-nullable enum.
        /// </summary>
        [JsonProperty("state")]
        [JsonConverter(typeof(PotentiallyInvalidStringEnumConverter))]
        public ConfigurationSummaryState State { get; set; }
        [JsonProperty("uri")]
        public string Uri { get; set; }
        [JsonProperty("server")]
        public ServerModel Server { get; } = new ServerModel();
        [JsonProperty("authentication")]
        public AuthenticationModel Authentication { get; } = new AuthenticationModel();
        [JsonProperty("https")]
        public HttpsModel Https { get; } = new HttpsModel();
        [JsonProperty("remote")]
        public RemoteModel Remote { get; } = new RemoteModel();
    }
}
