/*
 * A place record with a name and a province, serialized as JSON and printed as the name followed
 * by the province name in parentheses.
 */
using Newtonsoft.Json;
using System.Text;

namespace garderen.Domain
{
    public class City : DomainBase
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("province")]
        public Province Province { get; set; }

        public override string ToString()
        {
            // Province must be set, since its Name is read directly; "Ede" in "Gelderland" prints
            // as "Ede (Gelderland)".
            return new StringBuilder(Name).Append(" (").Append(Province.Name).Append(")").ToString();
        }
    }
}
