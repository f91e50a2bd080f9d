using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    // Converts a string value to an enum of the specified type, or the enum's default value if the value does not
    // represent a valid member of that enum.
    internal class PotentiallyInvalidStringEnumConverter : StringEnumConverter
    {
        /// <summary>
        /// Only a non-null token falls back to value 0. JSON null still goes through the base
        /// rules: null for a nullable enum, an exception otherwise.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var isNullToken = reader.TokenType == JsonToken.Null;

            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (JsonSerializationException) when (!isNullToken)
            {
                // For example "cors": "other" reads as Invalid.
                return Enum.ToObject(objectType, 0);
            }
        }
    }
}
