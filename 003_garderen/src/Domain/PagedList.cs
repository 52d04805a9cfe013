/*
 * PagedList extends List<T> with page metadata that is copied wholesale from a REST container or
 * another paged list; filling the items is left to the caller. The file also defines serializable
 * records for ECG recordings, medical reports and their measures, plus a holder for multipart
 * request parts.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

using garderen.Helpers;
using garderen.Network;

namespace garderen.Domain
{
    public class PagedList<T> : List<T>
    {
        public int TotalPages { get; set; }

        public int TotalElements { get; set; }

        public int Size { get; set; }

        /// <summary>
        /// Starts at -1 and ClearPaging resets it to -1, so a list with no paging applied can be
        /// told apart from one holding page 0.
        /// </summary>
        private int _number = -1;
        public int Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public int NumberOfElements { get; set; }

        public bool First { get; set; }

        public bool Last { get; set; }

        /// <summary>
        /// Copies only the seven paging fields and leaves the list's items alone; U constrains only
        /// the source, not T.
        /// </summary>
        public void SetPaging<U>(RestBase<U> restContainer) where U : DomainBase
        {
            TotalPages = restContainer.TotalPages;
            TotalElements = restContainer.TotalElements;
            Size = restContainer.Size;
            Number = restContainer.Number;
            NumberOfElements = restContainer.NumberOfElements;
            First = restContainer.First;
            Last = restContainer.Last;
        }

        /// <summary>
        /// Does the same copy from another paged list, whose element type may differ from T.
        /// </summary>
        public void SetPaging<U>(PagedList<U> list) where U : DomainBase
        {
            TotalPages = list.TotalPages;
            TotalElements = list.TotalElements;
            Size = list.Size;
            Number = list.Number;
            NumberOfElements = list.NumberOfElements;
            First = list.First;
            Last = list.Last;
        }

        public void ClearPaging()
        {
            TotalPages = 0;
            TotalElements = 0;
            Size = 0;
            Number = -1;
            NumberOfElements = 0;
            First = false;
            Last = false;
        }

        /// <summary>
        /// Removes the items and resets paging together; ClearPaging alone keeps the items.
        /// </summary>
        public void ClearAll()
        {
            Clear();
            ClearPaging();
        }
    }

    public class EcgData : DomainBase
    {
        [JsonProperty("numberOfSignals")]
        public int NumberOfSignals { get; set; }

        [JsonProperty("recordingDateTime")]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public System.DateTime RecordingDateTime { get; set; }

        [JsonProperty("samplesPerSecond")]
        public int SamplesPerSecond { get; set; }

        [JsonProperty("numberOfSamples")]
        public int NumberOfSamples { get; set; }

        [JsonProperty("measurement")]
        public Measurement Measurement { get; set; }

        [JsonProperty("waves")]
        public double[][] Waves { get; set; }

        [JsonProperty("leadNames")]
        public string[] LeadNames { get; set; }

        /// <summary>
        /// Array.CopyTo copies the references to each signal's array, so the clone shares its inner
        /// sample arrays with the original. The copy is sized by NumberOfSignals, so Waves must be
        /// non-null and no longer than that count, or CopyTo throws. Id, RecordingDateTime,
        /// Measurement and LeadNames are not carried over.
        /// </summary>
        public EcgData Clone()
        {
            var wavesCopy = new double[NumberOfSignals][];
            Waves.CopyTo(wavesCopy, 0);

            return new EcgData
            {
                NumberOfSamples = NumberOfSamples,
                NumberOfSignals = NumberOfSignals,
                SamplesPerSecond = SamplesPerSecond,
                Waves = wavesCopy,
            };
        }
    }

    public class MedicalReport : DomainBase
    {
        [JsonProperty("date")]
        [JsonConverter(typeof(UtcDateTimeConverter))]
        public System.DateTime Date { get; set; }

        [JsonProperty("notes")]
        public string Notes { get; set; }

        [JsonProperty("doctor")]
        public User Doctor { get; set; }
    }

    public class MedicalReportNotes : DomainBase
    {
        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("measures")]
        public List<MedicalReportMeasure> Measures { get; set; }
    }

    public class MedicalReportMeasure : DomainBase
    {
        [JsonProperty("startSec")]
        public decimal StartSec { get; set; }

        [JsonProperty("endSec")]
        public decimal EndSec { get; set; }

        [JsonProperty("startMilliVolt")]
        public decimal StartMilliVolt { get; set; }

        [JsonProperty("endMilliVolt")]
        public decimal EndMilliVolt { get; set; }
    }

    /// <summary>
    /// Groups a timestamp, a JSON body, raw bytes and a temporary file name; nothing here sets or
    /// validates them.
    /// </summary>
    public class RestMultipart
    {
        public System.DateTime DateTime { get; set; }

        public string Json { get; set; }

        public byte[] Data { get; set; }

        public string TempFileName { get; set; }
    }
}
