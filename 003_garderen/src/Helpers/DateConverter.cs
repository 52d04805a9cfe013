/*
 * Two Json.NET converters. DateConverter writes a DateTime as a date-only string and parses it
 * back with the same pattern. UtcDateTimeConverter writes timestamps in UTC with milliseconds and
 * an offset marker, and turns parsed values into local time, so a round trip gives back a local
 * time.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace garderen.Helpers
{
    public class DateConverter : DateTimeConverterBase
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue(((DateTime)value).ToString("yyyy-MM-dd"));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			// The TryParseExact result is not checked, so text that does not match the pattern
			// yields default(DateTime). The null provider means the current culture.
			DateTime.TryParseExact(reader.Value.ToString(), "yyyy-MM-dd", null, System.Globalization.DateTimeStyles.None, out var date);
            return date;
        }
    }

	public class UtcDateTimeConverter : IsoDateTimeConverter
	{
		public UtcDateTimeConverter()
		{
			DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffK";
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is DateTime)
			{
				// ToUniversalTime treats an Unspecified kind as local. The K specifier then writes
				// Z, because the value is now UTC.
				value = ((DateTime)value).ToUniversalTime();
			}

			base.WriteJson(writer, value, serializer);
		}
		
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			object result = base.ReadJson(reader, objectType, existingValue, serializer);
			if (result is DateTime)
			{
				result = ((DateTime)result).ToLocalTime();
			}
			return result;
		}
	}
}
