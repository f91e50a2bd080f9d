/*
 * Reads and writes a flags enum as a JSON array of member strings, while reusing the tolerant
 * single-value parsing of its base converter. On read, each array element is parsed on its own and
 * the results are ORed together. On write, the base converter's comma-joined string is split into
 * separate array elements, and zero is written as an empty array.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NationalInstruments.Web.ServerConfiguration.SharedModels
{
    internal class StringArrayEnumConverter : PotentiallyInvalidStringEnumConverter
    {
        /// <summary>
        /// Only flags enums, or nullable flags enums, are accepted; plain enums stay with the base
        /// converter.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return base.CanConvert(objectType) &&
                   ((Nullable.GetUnderlyingType(objectType) ?? objectType).GetCustomAttribute<FlagsAttribute>() != null);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // For a null token, the base converter returns null for a nullable target and throws
            // for a non-nullable one.
            if (reader.TokenType == JsonToken.Null)
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }

            // A single bare string is rejected; only an array or null is accepted.
            if (reader.TokenType != JsonToken.StartArray)
            {
                throw new JsonSerializationException(
                    $"When reading {objectType.Name} value, expected string array but found {reader.TokenType}");
            }

            // The value is accumulated as ulong so that underlying types of any width can be ORed.
            // For example, ["server","windows"] gives 1 | 2 = 3.
            var flags = 0UL;
            var enumStrings = JToken.Load(reader).ToObject<List<string>>();
            foreach (var enumString in enumStrings)
            {
                var enumReader = new JTokenReader(JToken.FromObject(enumString));
                enumReader.Read();
                // Each string is wrapped in its own token reader so the base converter sees a
                // single string value. An unknown string parses to 0 and adds no bits.
                var enumValue = base.ReadJson(enumReader, objectType, existingValue, serializer);
                flags |= Convert.ToUInt64(enumValue, CultureInfo.InvariantCulture);
            }

            return Enum.ToObject(objectType, flags);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }

            if (Convert.ToInt32(value, CultureInfo.InvariantCulture) == 0)
            {
                // Handle zero value explicitly because it has no string representation, which would result in a
                // JSON serialization exception when split.
                writer.WriteStartArray();
                writer.WriteEndArray();
                return;
            }

            var stringValueWriter = new JTokenWriter();
            base.WriteJson(stringValueWriter, value, serializer);
            // For a combined value, the base converter writes one string such as "server, ldap".
            var strings = (stringValueWriter.Token as JValue)?.Value as string;

            writer.WriteStartArray();
            // The values are trimmed because the joined string has a space after each comma.
            foreach (var stringValue in strings.Split(','))
            {
                writer.WriteValue(stringValue.Trim());
            }
            writer.WriteEndArray();
        }
    }
}
