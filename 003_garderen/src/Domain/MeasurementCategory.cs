/*
 * A category of measurements with a name, a code and a color; its display name comes from
 * Translator, which is given the code and the name.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class MeasurementCategory : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("color")]
        public string Color { get; set; }

        /// <summary>
        /// Ignored in JSON, so only the raw Name is sent.
        /// </summary>
        [JsonIgnore]
        public string TranslatedName
        {
            get
            {
                return Translator.Translate(Code, Name);
            }
        }
    }
}
