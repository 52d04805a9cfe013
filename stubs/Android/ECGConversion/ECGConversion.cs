// Stand-in of the ECGConversion library (ECG toolkit) and Communication.IO.Tools for the Android
// host stand-in. A full SCP-ECG encoder would outgrow its one caller, so the "SCP-ECG" format
// writes the demographics and the lead samples it is given, plainly, as UTF-8 text lines:
//   SCP-ECG stand-in
//   PatientID=<id>            FirstName=<name>     LastName=<name>      Gender=<Sex>
//   Age=<n> <AgeDefinition>   Weight=<n> <WeightDefinition>            Height=<n> <HeightDefinition>
//   BirthDate=<yyyy-MM-dd>    TimeAcquisition=<yyyy-MM-ddTHH:mm:ss>   AcqMachineID=<model description>
//   SamplesPerSecond=<n>      AVM=<mV per unit>    NrLeads=<n>
//   Lead=<LeadType>;<RhythmStart>;<RhythmEnd>;<sample>,<sample>,...   (one line per lead)
// (one key=value per line, in this order; numbers in invariant culture).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ECGConversion.ECGDemographics;
using ECGConversion.ECGSignals;

namespace Communication.IO.Tools
{
    public static class BytesTool
    {
        /// <summary>Writes src as ASCII into buffer at offset, at most length bytes, padding the rest with zeros.</summary>
        public static void writeString(string src, byte[] buffer, int offset, int length)
        {
            var bytes = Encoding.ASCII.GetBytes(src ?? "");
            for (int i = 0; i < length && offset + i < buffer.Length; i++)
                buffer[offset + i] = i < bytes.Length ? bytes[i] : (byte)0;
        }
    }
}

namespace ECGConversion
{
    public interface IECGFormat
    {
        IDemographic Demographics { get; }
        ISignal Signals { get; }
        /// <summary>0 on success.</summary>
        int Write(Stream output);
    }

    public sealed class ECGConverter
    {
        ECGConverter() { }
        public static ECGConverter Instance { get; } = new ECGConverter();

        /// <summary>A new empty file of the format; only "SCP-ECG" is known.</summary>
        public IECGFormat getFormat(string type) => type == "SCP-ECG" ? new PlainScpFormat() : null;
    }

    sealed class PlainScpFormat : IECGFormat, IDemographic, ISignal
    {
        Signals signals;
        ushort age, weight, height;
        AgeDefinition ageDefinition;
        WeightDefinition weightDefinition;
        HeightDefinition heightDefinition;

        public IDemographic Demographics => this;
        public ISignal Signals => this;

        public void Init()
        {
            PatientID = FirstName = LastName = null;
            Gender = Sex.Null;
            PatientBirthDate = null;
            TimeAcquisition = default;
            AcqMachineID = null;
            age = weight = height = 0;
        }

        public string PatientID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Sex Gender { get; set; }
        public Date PatientBirthDate { get; set; }
        public DateTime TimeAcquisition { get; set; }
        public AcquiringDeviceID AcqMachineID { get; set; }

        public int setPatientAge(ushort val, AgeDefinition def) { age = val; ageDefinition = def; return 0; }
        public int setPatientHeight(ushort val, HeightDefinition def) { height = val; heightDefinition = def; return 0; }
        public int setPatientWeight(ushort val, WeightDefinition def) { weight = val; weightDefinition = def; return 0; }

        public int setSignals(Signals signals)
        {
            if (signals?.Leads == null || signals.Leads.Length == 0 || signals.Leads.Any(l => l?.Rhythm == null)) return 1;
            this.signals = signals;
            return 0;
        }

        public int Write(Stream output)
        {
            if (output == null || signals == null) return 1;
            var c = CultureInfo.InvariantCulture;
            var text = new StringBuilder();
            void Line(string key, object value) => text.Append(key).Append('=').Append(Convert.ToString(value, c)).Append('\n');
            text.Append("SCP-ECG stand-in\n");
            Line("PatientID", PatientID);
            Line("FirstName", FirstName);
            Line("LastName", LastName);
            Line("Gender", Gender);
            Line("Age", age + " " + ageDefinition);
            Line("Weight", weight + " " + weightDefinition);
            Line("Height", height + " " + heightDefinition);
            Line("BirthDate", PatientBirthDate);
            Line("TimeAcquisition", TimeAcquisition.ToString("yyyy-MM-ddTHH:mm:ss", c));
            Line("AcqMachineID", AcqMachineID == null ? "" : Encoding.ASCII.GetString(AcqMachineID.ModelDescription).TrimEnd('\0'));
            Line("SamplesPerSecond", signals.RhythmSamplesPerSecond);
            Line("AVM", signals.RhythmAVM);
            Line("NrLeads", signals.NrLeads);
            foreach (var lead in signals.Leads)
                Line("Lead", $"{lead.Type};{lead.RhythmStart};{lead.RhythmEnd};{string.Join(",", lead.Rhythm.Select(s => s.ToString(c)))}");
            var bytes = Encoding.UTF8.GetBytes(text.ToString());
            output.Write(bytes, 0, bytes.Length);
            return 0;
        }
    }
}

namespace ECGConversion.ECGDemographics
{
    public enum Sex { Null = 0, Male, Female, Unspecified }
    public enum AgeDefinition { Unspecified = 0, Years }
    public enum HeightDefinition { Unspecified = 0, Centimeters }
    public enum WeightDefinition { Unspecified = 0, Kilogram }

    public sealed class Date
    {
        public Date(ushort year, byte month, byte day) { Year = year; Month = month; Day = day; }
        public ushort Year { get; }
        public byte Month { get; }
        public byte Day { get; }
        public override string ToString() => $"{Year:0000}-{Month:00}-{Day:00}";
    }

    public sealed class AcquiringDeviceID
    {
        /// <summary>noDeviceId: start with an empty identification.</summary>
        public AcquiringDeviceID(bool noDeviceId) { }
        public byte[] ModelDescription { get; } = new byte[6];
    }

    public interface IDemographic
    {
        void Init();
        string PatientID { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        Sex Gender { get; set; }
        Date PatientBirthDate { get; set; }
        DateTime TimeAcquisition { get; set; }
        AcquiringDeviceID AcqMachineID { get; set; }
        int setPatientAge(ushort val, AgeDefinition def);
        int setPatientHeight(ushort val, HeightDefinition def);
        int setPatientWeight(ushort val, WeightDefinition def);
    }
}

namespace ECGConversion.ECGSignals
{
    public enum LeadType { Unknown = 0, I = 1, II, V1, V2, V3, V4, V5, V6, III = 61, aVR, aVL, aVF }

    public interface ISignal
    {
        /// <summary>0 on success.</summary>
        int setSignals(Signals signals);
    }

    public class Signal
    {
        public LeadType Type { get; set; }
        public short[] Rhythm { get; set; }
        public int RhythmStart { get; set; }
        public int RhythmEnd { get; set; }
    }

    public class Signals
    {
        public byte NrLeads { get; set; }
        public int RhythmSamplesPerSecond { get; set; }
        public double RhythmAVM { get; set; }
        internal Signal[] Leads { get; private set; }
        public void SetLeads(Signal[] leads) { Leads = leads; NrLeads = (byte)(leads?.Length ?? 0); }
    }
}
