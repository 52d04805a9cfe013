/*
 * Describes one ECG recording in JSON: the patient, the device, the time, the signal layout,
 * pulse, checksum, client and the measurement it belongs to.
 */
using System;
using Newtonsoft.Json;
using garderen.Helpers;

namespace garderen.Domain
{
    public class EcgMetaData : DomainBase
    {
        [JsonProperty("patientId")]
        public string PatientId { get; set; }

        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        /// <summary>
        /// The recording time goes through UtcDateTimeConverter rather than the serializer's
        /// default date handling.
        /// </summary>
        [JsonProperty("recordingDateTime"), JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime RecordingDateTime { get; set; }

        [JsonProperty("numberOfSignals")]
        public int NumberOfSignals { get; set; }

        [JsonProperty("samplesPerSecond")]
        public int SamplesPerSecond { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("pulse")]
        public decimal Pulse { get; set; }

        [JsonProperty("checksum")]
        public long Checksum { get; set; }

        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Nests a whole Measurement, so serializing this record also writes that measurement's
        /// values and patient.
        /// </summary>
        [JsonProperty("measurement")]
        public Measurement Measurement { get; set; }
    }
}
