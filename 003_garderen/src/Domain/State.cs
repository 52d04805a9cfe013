/*
 * A named, coded state record, used as the birth state in UserDetail; it prints as its name.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class State : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
