/*
 * Bundles a recording's day and night boundaries, an optional morning start and its list of
 * measurements for JSON transfer.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace garderen.Domain
{
    [JsonObject("abpmHolterValue")]
    public class AbpmHolterValue : DomainBase
    {
        [JsonProperty("dayStartTime")]
        public TimeSpan DayStartTime { get; set; }
        [JsonProperty("dayEndTime")]
        public TimeSpan DayEndTime { get; set; }
        [JsonProperty("nightStartTime")]
        public TimeSpan NightStartTime { get; set; }
        [JsonProperty("nightEndTime")]
        public TimeSpan NightEndTime { get; set; }
        [JsonProperty("morningStartTime")]
        public TimeSpan? MorningStartTime { get; set; }
        /// <summary>
        /// Excluded from JSON, so after reading it keeps the default value until code sets it.
        /// </summary>
        [JsonIgnore]
        public DateTime RecordingDateTime { get; set; }
        [JsonProperty("abpmHolterMeasurements")]
        public List<AbpmHolterMeasurement> AbpmHolterMeasurements { get; set; }
    }
}
