/*
 * Address and place details for a user: a domicile address, a birth state, and City references for
 * birth, city and domicile.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class UserDetail : DomainBase
    {
        [JsonProperty("domicileAddress")]
        public string DomicileAddress { get; set; }

        [JsonProperty("birthState")]
        public State BirthState { get; set; }

        [JsonProperty("birthCity")]
        public City BirthCity { get; set; }

        [JsonProperty("city")]
        public City City { get; set; }

        [JsonProperty("domicileCity")]
        public City DomicileCity { get; set; }
    }
}
