/*
 * Contract for an ECG data source: acquire data asynchronously, parse raw bytes into per-lead
 * sample lists or an EcgData, and report the lead count and samples per second.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using garderen.Domain;

namespace garderen.Droid.Interfaces {
    public interface IEcgRealTimeData {

        Task AcquireDataAsync();
        void ParseData(byte[] rawBytes, ref List<double>[] leads);
        void ParseData(List<byte[]> rawBytes, ref List<double>[] leads);
        EcgData ParseData(List<byte> bytes);
        int GetNumberOfLeads();
        int GetSamplesPerSecond();
    }
}
