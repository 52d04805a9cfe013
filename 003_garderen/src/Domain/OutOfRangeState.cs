/*
 * A named, coded state record, with three fixed id constants that a state's Id can be compared
 * against.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class OutOfRangeState : DomainBase
    {
        public const string ID_ASSIGNED = "6da93fb4-278b-4c4d-b3da-233d15f20b4a";
        public const string ID_CLOSED = "9f1fe87d-50e3-46c4-8f55-ef07f999d3de";
        public const string ID_OPENED = "fe434d83-79bc-47d6-bd5e-79420d7b088d";

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
