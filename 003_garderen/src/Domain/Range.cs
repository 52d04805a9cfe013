/*
 * A range definition for one measurement type, with overall bounds and the graded items that
 * Measurement and SharedData search for the normal band.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class Range : DomainBase
    {
        [JsonProperty("min")]
        public decimal Min { get; set; }

        [JsonProperty("max")]
        public decimal Max { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("rangeItems")]
        public List<RangeItem> RangeItems { get; set; }

        [JsonProperty("measurementType")]
        public MeasurementType MeasurementType { get; set; }

        /// <summary>
        /// Passes Min through the type's ConvertValue; MeasurementType must be set, or reading this
        /// throws.
        /// </summary>
        [JsonIgnore]
        public decimal ConvertedMin
        {
            get
            {
                return MeasurementType.ConvertValue(Min);
            }
        }

        [JsonIgnore]
        public decimal ConvertedMax
        {
            get
            {
                return MeasurementType.ConvertValue(Max);
            }
        }
    }
}
