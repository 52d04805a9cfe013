/*
 * Holds one measurement of a recorded series as it travels over JSON: its sequence number, the
 * time it was taken, systolic, diastolic and heart rate values, and mode and error code fields,
 * all as short integers. The timestamp goes through UtcDateTimeConverter, so it is written in UTC
 * and read back as local time.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using garderen.Helpers;

namespace garderen.Domain
{
    public class AbpmHolterMeasurement : DomainBase
    {
        [JsonProperty("sequenceNumber")]
        public short SequenceNumber { get; set; }
        [JsonProperty("recordingDateTime")]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public DateTime RecordingDateTime { get; set; }
        [JsonProperty("systolic")]
        public short Systolic { get; set; }
        [JsonProperty("diastolic")]
        public short Diastolic { get; set; }
        [JsonProperty("heartRate")]
        public short HeartRate { get; set; }
        [JsonProperty("mode")]
        public short Mode { get; set; }
        [JsonProperty("errorCode")]
        public short ErrorCode { get; set; }

        /// <summary>
        /// Builds a multi-line dump with one "Name = value" line per property; the timestamp is
        /// formatted with the current culture's default pattern.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SequenceNumber = ").Append(SequenceNumber).AppendLine();
            sb.Append("RecordingDateTime = ").Append(RecordingDateTime).AppendLine();
            sb.Append("Systolic = ").Append(Systolic).AppendLine();
            sb.Append("Diastolic = ").Append(Diastolic).AppendLine();
            sb.Append("HeartRate = ").Append(HeartRate).AppendLine();
            sb.Append("Mode = ").Append(Mode).AppendLine();
            sb.Append("ErrorCode = ").Append(ErrorCode).AppendLine();
            return sb.ToString();
        }
    }
}
