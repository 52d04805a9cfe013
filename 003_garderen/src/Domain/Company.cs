/*
 * Company data with a name and a logo string, mapped to lowercase JSON keys.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class Company : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("logo")]
        public string Logo { get; set; }
    }
}
