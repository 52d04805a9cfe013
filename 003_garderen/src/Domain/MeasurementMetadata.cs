/*
 * A JSON record tying a recording to its patient, device, time, notes and measurement. It has the
 * same shape as EcgMetaData but carries an AbpmHolterValue instead of signal details.
 */
using System;
using Newtonsoft.Json;
using garderen.Helpers;

namespace garderen.Domain
{
    public class MeasurementMetadata : DomainBase
    {
        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("abpmHolterValue")]
        public AbpmHolterValue AbpmHolterValue { get; set; }

        /// <summary>
        /// The recording time is converted by UtcDateTimeConverter, as in EcgMetaData.
        /// </summary>
        [JsonProperty("recordingDateTime"), JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime RecordingDateTime { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("measurement")]
        public Measurement Measurement { get; set; }
    }
}
