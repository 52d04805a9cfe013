/*
 * Shared contract for the ECG dongle helpers. It holds the constants used to build USB commands
 * and match device ids, state filled while parsing (packet size, sampling frequency and range
 * maximum), and the abstract parsing and command methods that each dongle model implements.
 */
using System.Collections.Generic;
using garderen.Domain;

namespace garderen.Droid.Helpers
{
    public abstract class EcgDongleBase
    {
        /// <summary>
        /// Written as eight bytes at the end of the start and stop command packages.
        /// </summary>
        protected const long USB_ACCESS_KEY = 1304623634452003488L;

        protected const byte USB_HID = 0x2;

        /// <summary>
        /// The dongles' USB vendor and product ids.
        /// </summary>
        public const int mVENDOR_ID = 1155;
        /// <summary>
        /// Product ids that tell the six-lead and twelve-lead dongles apart under the shared vendor
        /// id.
        /// </summary>
        public const int mP6LEAD_PRODUCT_ID = 22336;
        public const int mP12LEAD_PRODUCT_ID = 22337;

        public int MaxPacketSize { get; set; }

        public ushort SamplingFrequency { get; set; }

        public ushort EcgDataRangeMax { get; set; }

        public byte[] EcgData { get; set; }

        public List<List<double>> Leads { get; set; } = new List<List<double>>();

        public abstract int GetLeadsCount();

        public abstract int GetNumberOfSamples();

        public abstract void TestData(int mReadTimeSecs);

        public abstract void ParseRealTimeData(byte[] bytes, ref List<double>[] leads);
        public abstract void ParseData();
        public abstract EcgData ParseData(List<byte> bytes);

        public abstract void NormalizeData();
        public abstract void CalculateData();

        public abstract byte[] CreateStartCommandPackage();

        public abstract byte[] CreateStopCommandPackage();

        public abstract void Clear();
    }
}
