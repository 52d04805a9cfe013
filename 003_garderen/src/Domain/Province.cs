/*
 * A named province record; City prints this name in parentheses.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class Province : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
