/*
 * Sex is serialized as the strings M and F, because StringEnumConverter honors the EnumMember
 * values; Height and Weight are nullable, so a missing value stays null instead of 0.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace garderen.Domain
{
    [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum Sex
    {
        [EnumMember(Value = "M")]
        Male,

        [EnumMember(Value = "F")]
        Female,
    }

    public class UserInfo : DomainBase
    {
        [JsonProperty("sex")]
        public Sex Sex { get; set; }

        [JsonProperty("height")]
        public decimal? Height { get; set; }

        [JsonProperty("weight")]
        public decimal? Weight { get; set; }
    }
}
