/*
 * Wraps System.Text.Json behind a converter and a deserializer interface, so one JsonService
 * instance can go to code needing either.
 */
using System.Text.Json;

namespace Reliable.CrossCuttingServices.Json
{
    public interface IJsonConverter
    {
        string CompactConvertNoFormatting(object value);
    }

    public interface IJsonDeserializer
    {
        T DeserializeObject<T>(string json);
    }

    /// <summary>
    /// Converts objects to and from compact JSON with System.Text.Json.
    /// </summary>
    public class JsonService : IJsonConverter, IJsonDeserializer
    {
        public string CompactConvertNoFormatting(object value)
        {
            // Default options write compact output with no indentation and keep property names as
            // declared.
            return JsonSerializer.Serialize(value);
        }

        public T DeserializeObject<T>(string json)
        {
            // Malformed JSON throws JsonException.
            return JsonSerializer.Deserialize<T>(json);
        }
    }
}
