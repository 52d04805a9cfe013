/*
 * Wraps Newtonsoft.Json. ToJson leaves out null properties and adds UtcDateTimeConverter to the
 * serializer. FromJson uses the default settings, so that converter is not applied when reading.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace garderen.Helpers
{
    public static class JsonHelper
    {
        public static T FromJson<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings() {
                NullValueHandling = NullValueHandling.Ignore,
                Converters = { new UtcDateTimeConverter() }
            });
        }
    }
}
