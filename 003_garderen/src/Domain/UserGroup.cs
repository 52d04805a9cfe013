/*
 * A named group with a logo that prints as its name; a measurement with no group counts as
 * self-made.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class UserGroup : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("logo")]
        public string Logo { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
