/*
 * Points at one measurement value outside its normal band; Measurement.Save posts one of these for
 * each such value.
 */
using Newtonsoft.Json;

namespace garderen.Domain
{
    public class OutOfRangeMeasurement : DomainBase
    {
        [JsonProperty("measurementValue")]
        public MeasurementValue MeasurementValue { get; set; }
    }
}
