/*
 * Lets Json.NET fill double and double? members from JSON numbers or from strings that use a comma
 * or a point as the decimal separator. CanWrite is false, so writing falls back to the
 * serializer's default and WriteJson is not reached.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace Calvanix.LANNORIA.Mobile.Helpers
{
    /// <summary>
    /// Reads doubles that the server may send as strings, with a comma or a point ("12,5").
    /// </summary>
    public class DoubleJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(double) || objectType == typeof(double?);

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A null token or a blank string such as "" or "  " maps to null for double? and to 0
            // for double.
            if (reader.TokenType == JsonToken.Null || reader.TokenType == JsonToken.String && string.IsNullOrWhiteSpace((string)reader.Value))
            {
                return objectType == typeof(double?) ? null : (object)0d;
            }
            if (reader.TokenType == JsonToken.String)
            {
                // "12,5" becomes "12.5" and parses as 12.5 whatever the device culture.
                return double.Parse(((string)reader.Value).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
            }
            return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) => throw new NotSupportedException();
    }
}
