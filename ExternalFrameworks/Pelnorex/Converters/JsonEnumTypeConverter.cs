/*
 * Makes Json.NET read and write enums as names: reading parses the token's text
 * case-insensitively, so "clientrequest" yields CommandType.ClientRequest, and writing emits
 * value.ToString().
 */
using Newtonsoft.Json;

namespace Torrador.DeviceManager.ExternalFrameworks.Pelnorex.Converters
{
    public class JsonEnumTypeConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType.IsEnum;
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            return System.Enum.Parse(objectType, reader.Value.ToString(), true);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
