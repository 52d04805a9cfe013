/*
 * A role record with a name, listed in User.Roles.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class Role : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
