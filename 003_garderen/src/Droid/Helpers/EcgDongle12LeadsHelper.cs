/*
 * Builds start and stop commands for a 12-lead ECG USB dongle and turns the fixed-size packets it
 * returns into calibrated lead values. Recorded data takes one of two paths. The first is
 * ParseData, NormalizeData and CalculateData, which work on the EcgData buffer and the base Leads.
 * The second is ParseData(List<byte>), which runs ParseDataInternal then CalculateLeads and
 * returns an EcgData object. Both paths store raw samples in eight channel lists, fill lost
 * packets with averaged samples, and convert using gains and offsets that calibration packets
 * write into the shared mCalibrationData. ParseRealTimeData converts one packet at a time into the
 * caller's lead lists.
 */
using System;
using System.Collections.Generic;
using garderen.Helpers;
using garderen.Domain;
using System.Diagnostics;
using System.Numerics;

namespace garderen.Droid.Helpers
{
    /// <summary>
    /// Members used here without being declared, such as EcgData, Leads, MaxPacketSize,
    /// EcgDataRangeMax, SamplingFrequency and USB_ACCESS_KEY, come from EcgDongleBase. Lead slots
    /// are fixed: 1 and 2 hold channels II and III, 6 to 11 hold V1 to V6, and 0, 3, 4 and 5 are
    /// computed from II and III.
    /// </summary>
    public class EcgDongle12LeadsHelper : EcgDongleBase
    {
        #region Constants

        private const bool TEST_SIGNAL = false;

        /// <summary>
        /// Second byte of the command body, right after the handler number; the stop command uses 0
        /// in the same place.
        /// </summary>
        private const byte USB_START_COMMAND_CODE = 0x01;
        private const byte USB_START_COMMAND_TEST_CODE = 0x02;
        private const byte USB_STOP_COMMAND_CODE = 0;
        private const byte USB_HID_INDEX = 0;
        private const byte USB_CRC8_INDEX = 1;
        private const byte USB_HANDLER_FUNCTION_NUMBER = 0x02;
        /// <summary>
        /// Sent in both commands and also part of the divisor in every raw-to-value conversion, raw
        /// / (EcgDataRangeMax × USB_FREQ_MULTI), so changing it changes the command and the scale
        /// of all leads together.
        /// </summary>
        private const byte USB_FREQ_MULTI = 5;
        private const byte USB_AVERAGE = 5;
        private const byte USB_CRUTCHES = 0;
        private const byte USB_START_COMMAND_REJECT = 0;

        /// <summary>
        /// Second byte of each received packet. Recorded parsing throws on any other id, while
        /// ParseRealTimeData logs a warning and ignores the packet.
        /// </summary>
        private const byte USB_PACKAGE_ID_IDENTIFICATOR = 3;
        private const byte USB_PACKAGE_ID_CALIBRATION = 1;
        private const byte USB_PACKAGE_ID_ECG = 2;

        /// <summary>
        /// Index set byte of a calibration packet: 0 carries coefficients for II and III, 1 for V1
        /// to V3, 2 for V4 to V6. A full calibration therefore takes three packets, and channels
        /// whose set never arrives keep their previous or default coefficients.
        /// </summary>
        private const byte USB_INDEX_SET_0 = 0;
        private const byte USB_INDEX_SET_1 = 1;
        private const byte USB_INDEX_SET_2 = 2;

        /// <summary>
        /// Eight measured channels plus four computed leads; sizes the Leads lists and the jagged
        /// array built by CalculateLeads.
        /// </summary>
        private const int LEADS_COUNT = 12;

        #endregion

        #region Private fields

        /// <summary>
        /// Counts every synthetic packet added by FillMissingPackage. Neither parse path resets it,
        /// so the logged figure adds up over the life of the object.
        /// </summary>
        private int mPackageMissingCalculated;

        /// <summary>
        /// Shared by all parse paths and kept between calls: each calibration packet overwrites
        /// only the coefficients of its index set, and later conversions use whatever values are
        /// current, including ones from an earlier buffer.
        /// </summary>
        private readonly CalibrationData mCalibrationData = new CalibrationData();
        /// <summary>
        /// All eight channel lists grow together, three samples per ECG packet. Only this class can
        /// reach them, and each parse of a whole buffer empties them first.
        /// </summary>
        private List<short> mChannelII = new List<short>();
        private List<short> mChannelIII = new List<short>();
        private List<short> mChannelV1 = new List<short>();
        private List<short> mChannelV2 = new List<short>();
        private List<short> mChannelV3 = new List<short>();
        private List<short> mChannelV4 = new List<short>();
        private List<short> mChannelV5 = new List<short>();
        private List<short> mChannelV6 = new List<short>();

        private PackageObj mLastPackage = null;

        /// <summary>
        /// Scratch values for ParseRealTimeData; sampleII and sampleIII must both be set for a
        /// frame before the four derived leads are computed from them.
        /// </summary>
        private short sample;
        private double sampleII;
        private double sampleIII;

        #endregion

        #region .ctor

        /// <summary>
        /// Sampling frequency is fixed at 1000 samples per second by GetFrequency and is not taken
        /// from any received packet.
        /// </summary>
        public EcgDongle12LeadsHelper()
        {
            SamplingFrequency = GetFrequency();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Result is handler, CRC8, handler, start code, access key bytes, USB_FREQ_MULTI,
        /// USB_AVERAGE, USB_CRUTCHES, then 49 zeros. It comes out the same length as the stop
        /// command, which has one setting byte fewer and 50 zeros.
        /// </summary>
        public override byte[] CreateStartCommandPackage()
        {
            Logger.Info("Enter");

            var package = new List<byte>();

            package.Add(USB_HANDLER_FUNCTION_NUMBER);
            package.Add(USB_START_COMMAND_CODE);

            // Reversed on big-endian hosts so the key goes out least significant byte first on
            // every platform.
            var keyBytes = BitConverter.GetBytes(USB_ACCESS_KEY);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(keyBytes);
            }

            package.AddRange(keyBytes);
            package.Add(USB_FREQ_MULTI);
            package.Add(USB_AVERAGE);
            package.Add(USB_CRUTCHES);

            for (int j = 0; j < 49; j++)
                package.Add(0);

            // The CRC covers only the body built so far. The handler byte is then inserted at 0
            // and the CRC at 1, leaving both leading bytes outside the checksum; doing the two
            // inserts in the other order would put the CRC first.
            var crc8Value = Crc8Helper.Crc8(package.ToArray());
            package.Insert(0, USB_HANDLER_FUNCTION_NUMBER);
            package.Insert(1, crc8Value);

            return package.ToArray();
        }

        /// <summary>
        /// Same framing as the start command but with stop code 0 and no USB_AVERAGE byte; the
        /// extra zero byte of padding keeps both commands equally long.
        /// </summary>
        public override byte[] CreateStopCommandPackage()
        {
            Logger.Info("Enter");

            var package = new List<byte>();

            package.Add(USB_HANDLER_FUNCTION_NUMBER);
            package.Add(USB_STOP_COMMAND_CODE);

            var keyBytes = BitConverter.GetBytes(USB_ACCESS_KEY);

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(keyBytes);
            }

            package.AddRange(keyBytes);
            package.Add(USB_FREQ_MULTI);
            package.Add(USB_CRUTCHES);

            for (int j = 0; j < 50; j++)
                package.Add(0);

            var crc8Value = Crc8Helper.Crc8(package.ToArray());
            package.Insert(0, USB_HANDLER_FUNCTION_NUMBER);
            package.Insert(1, crc8Value);

            return package.ToArray();
        }

        /// <summary>
        /// Parses the whole EcgData buffer into the eight channel lists; NormalizeData and then
        /// CalculateData must follow to produce lead values. Throws on an empty buffer, a length
        /// that is not a whole number of packets, an unknown package id or an unknown index set.
        /// </summary>
        public override void ParseData()
        {
            Logger.Info("Enter");

            var stopWatch = Stopwatch.StartNew();

            if (EcgData == null || EcgData.Length == 0)
            {
                throw new Exception("EcgDongle12LeadsHelper.ParseData: No data to parse");
            }

            // Every packet starts at a multiple of MaxPacketSize, and the skip loops after each
            // packet depend on that, so a partial packet is rejected here before any channel is
            // touched.
            if (EcgData.Length % this.MaxPacketSize != 0)
            {
                throw new Exception("EcgDongle12LeadsHelper.ParseData: Inconsistent data");
            }

            // Channels are only appended to during parsing, so they are emptied first; otherwise
            // samples from a previous parse would be mixed in.
            foreach (var channel in new[] { mChannelII, mChannelIII, mChannelV1, mChannelV2, mChannelV3, mChannelV4, mChannelV5, mChannelV6 })
                channel.Clear();

            byte usbHidNumber = 0;
            byte usbPackageId = 0;
            int packageCount = 0;
            int dataCounter = 0;
            // Buffer number of the previous ECG packet, the baseline for gap detection;
            // hasFirstPacket keeps the first ECG packet from being compared with this initial
            // zero.
            byte lastBufferNumber = 0;
            bool hasFirstPacket = true;
            bool lastPackageReceived = false;

            // Each pass reads one packet (HID byte, package id, then the type-specific body) and
            // ends by jumping to the next packet boundary.
            do
            {
                usbHidNumber = EcgData[dataCounter++];
                usbPackageId = EcgData[dataCounter++];

                switch (usbPackageId)
                {
                    case USB_PACKAGE_ID_IDENTIFICATOR:
                        {
                            Logger.Debug("---------------------------");
                            Logger.Debug("Parsing identificator package");

                            Logger.Debug("HID: {0}", usbHidNumber);
                            Logger.Debug("PackageId: {0}", usbPackageId);

                            // BigInteger(byte[]) reads the 16 bytes as little-endian two's
                            // complement, so the logged decimal is negative when the top bit of
                            // the last byte is set.
                            var serial = new byte[16];
                            Array.Copy(EcgData, dataCounter, serial, 0, 16);
                            var chipDecimalSerialNumber = new BigInteger(serial);
                            Logger.Debug("ChipSerialNumber: {0}", chipDecimalSerialNumber);
                            dataCounter += 16;

                            // BitConverter reads in host byte order. The identificator fields are
                            // only logged and have no effect on how later packets are parsed.
                            var mcuCode = BitConverter.ToUInt32(EcgData, dataCounter);
                            Logger.Debug("MicrocontrollerModelCode: {0}", mcuCode);
                            dataCounter += 4;

                            var loaderVersion = BitConverter.ToUInt32(EcgData, dataCounter);
                            Logger.Debug("LoaderVersion: {0}", loaderVersion);
                            dataCounter += 4;

                            var firmwareVersion = BitConverter.ToUInt32(EcgData, dataCounter);
                            Logger.Debug("FirmwareVersion: {0}", firmwareVersion);
                            dataCounter += 4;

                            var channels = EcgData[dataCounter++];
                            Logger.Debug("Channels: {0}", channels);

                            packageCount++;
                            // Advances to the first byte of the next packet, MaxPacketSize ×
                            // packageCount. The identificator uses 31 bytes including the two
                            // header bytes, and the rest of the packet is skipped as padding.
                            for (; dataCounter < MaxPacketSize * packageCount; dataCounter++);

                            Logger.Debug("Identificator package ({0}) finished", packageCount);
                            Logger.Debug("----------------------------");
                        }
                        break;

                    case USB_PACKAGE_ID_CALIBRATION:
                        {
                            Logger.Debug("---------------------------");
                            Logger.Debug("Parsing calibration package");

                            Logger.Debug("HID: {0}", usbHidNumber);
                            Logger.Debug("PackageId: {0}", usbPackageId);

                            // Range max is part of the divisor in every later conversion; each
                            // calibration packet overwrites it, whatever its index set.
                            EcgDataRangeMax = BitConverter.ToUInt16(EcgData, dataCounter);
                            Logger.Debug("ECG data range max: {0}", EcgDataRangeMax);
                            dataCounter += 2;

                            dataCounter += 3;  //зарезервированные байты

                            var indexSet = EcgData[dataCounter++];
                            Logger.Debug("IndexSet:{0}", indexSet);

                            // Each coefficient method reads from the current position through ref
                            // dataCounter and advances it by 48 bytes, so a calibration packet
                            // fills 2 + 2 + 3 + 1 + 48 = 56 bytes before padding.
                            switch (indexSet)
                            {
                                case USB_INDEX_SET_0:
                                    CoefficientIndexSet0(ref dataCounter);
                                    break;

                                case USB_INDEX_SET_1:
                                    CoefficientIndexSet1(ref dataCounter);
                                    break;

                                case USB_INDEX_SET_2:
                                    CoefficientIndexSet2(ref dataCounter);
                                    break;

                                default:
                                    throw new Exception("EcgDongle12LeadsHelper.ParseData: Unknown Index Set");
                            }

                            Logger.Debug("EcgDongle12LeadsHelper.ParseData: Calibration data: {0}", mCalibrationData.ToString());

                            packageCount++;
                            for (; dataCounter < MaxPacketSize * packageCount; dataCounter++);

                            Logger.Debug("Calibration package ({0}) finished", packageCount);
                            Logger.Debug("----------------------------");
                        }
                        break;

                    case USB_PACKAGE_ID_ECG:
                        {
                            // Bit 0 of para12 set means more packets follow, and clear marks the
                            // last packet before stop. bufferNumber is a one-byte sequence counter
                            // used to detect lost packets.
                            var para12 = EcgData[dataCounter++];
                            var bufferNumber = EcgData[dataCounter++];

                            // Body holds three frames of eight int16 values in host byte order, in
                            // channel order II, III, V1 to V6, 48 bytes in all. Each frame adds
                            // one sample to every channel, so all eight lists stay the same
                            // length.
                            for (int i = 0; i < 3; i++)
                            {
                                var sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelII.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelIII.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelV1.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelV2.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelV3.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelV4.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelV5.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(EcgData, dataCounter);
                                mChannelV6.Add(sample);
                                dataCounter += 2;
                            }

                            // Must run after the current packet's samples are appended. The gap
                            // filler averages the previous packet with these newest three samples;
                            // the first ECG packet has no previous one, so none is missing before it.
                            var missingCount = hasFirstPacket ? 0 : CountMissingPackage(lastBufferNumber, bufferNumber);
                            hasFirstPacket = false;
                            if (missingCount > 0)
                            {
                                FillMissingPackage(missingCount);
                            }
                            // Updated after any gap fill, so the next packet is compared with this
                            // one and not with the synthetic packets.
                            lastBufferNumber = bufferNumber;

                            packageCount++;
                            for (; dataCounter < this.MaxPacketSize * packageCount; dataCounter++);

                            // Tested after the samples are stored, so the stop packet's own
                            // samples are kept, and any packets after it in the buffer are not
                            // parsed.
                            if ((para12 & 1) == 0)
                            {
                                Logger.Debug("Last package before stop");
                                lastPackageReceived = true;
                            }
                        }
                        break;

                    default:
                        throw new Exception("EcgDongle12LeadsHelper.ParseData: Unknown package identificator");
                }

            } while (!lastPackageReceived && dataCounter != EcgData.Length);

            // Timing is logged only when the loop ended by reaching the end of the buffer; integer
            // division gives whole seconds, so 1999 ms logs as 1.
            if (!lastPackageReceived)
            {
                Logger.Debug("Parse data finished");

                stopWatch.Stop();
                Logger.Debug("EcgDongle12LeadsHelper.ParseData: Elapsed time (s): {0}", stopWatch.ElapsedMilliseconds / 1000);
            }

            Logger.Debug("Package received from device: {0}", packageCount);
            Logger.Debug("Package missing calculated: {0}", mPackageMissingCalculated);
        }

        /// <summary>
        /// Each pass inserts one synthetic packet of three samples into every channel just before
        /// the current packet, keeping the lists equal in length. With two missing packets, the
        /// second pass averages the first synthetic packet with the current one.
        /// </summary>
        private void FillMissingPackage(int missingCount)
        {
            for (int i = 0; i < missingCount; i++)
            {
                AddPackageMissing(ref mChannelII);
                AddPackageMissing(ref mChannelIII);
                AddPackageMissing(ref mChannelV1);
                AddPackageMissing(ref mChannelV2);
                AddPackageMissing(ref mChannelV3);
                AddPackageMissing(ref mChannelV4);
                AddPackageMissing(ref mChannelV5);
                AddPackageMissing(ref mChannelV6);

                mPackageMissingCalculated++;
            }
        }

        /// <summary>
        /// The sum is taken as int, so two shorts cannot overflow, and half of any such sum fits
        /// back in a short. Integer division truncates toward zero: 7 and 8 give 7, while -3 and 0
        /// give -1.
        /// </summary>
        private short CalculatePackageMissingAverage(short pSample, short sample)
        {
            return Convert.ToInt16((pSample + sample) / 2);
        }

        /// <summary>
        /// Needs at least six samples at the end of the channel (the previous packet's three, then
        /// the current packet's three) with Count a multiple of three. Example with 10, 20, 30 then
        /// 40, 50, 60: j = 1 averages 30 and 60, j = 2 averages 20 and 50, and j = 3 averages 10
        /// and 40. Each result goes in at index 3, giving 10, 20, 30, 25, 35, 45, 40, 50, 60.
        /// </summary>
        private void AddPackageMissing(ref List<short> channel)
        {
            for (int j = 1; j < 4; j++)
            {
                // Each earlier insert shifts the current packet one place right, and subtracting j
                // offsets that. With Count 6, 7 and 8 stopIndex is 5 each time, pointing at the
                // current packet's samples 2, 1 and 0 in turn.
                var stopIndex = channel.Count - j;
                // When Count starts as a multiple of three, stopIndex % 3 is 2 in all three steps.
                // startIndex is then stopIndex − 2 − j, the matching sample of the previous
                // packet: 2, 1 and 0 in the example above.
                var startIndex = stopIndex - stopIndex % 3 - j;

                var missingValue = CalculatePackageMissingAverage(channel[startIndex], channel[stopIndex]);
                channel.Insert(startIndex + j, missingValue);
            }
        }

        /// <summary>
        /// Converts each raw sample to k × (raw / (EcgDataRangeMax × USB_FREQ_MULTI) + b) with its
        /// channel's coefficients, filling lead slots 1, 2 and 6 to 11. Slots 0 and 3 to 5 are left
        /// empty for CalculateData. Throws if any channel is empty.
        /// </summary>
        public override void NormalizeData()
        {
            Logger.Info("Enter");

            if (mChannelII.Count == 0 || mChannelIII.Count == 0 || mChannelV1.Count == 0
                || mChannelV2.Count == 0 || mChannelV3.Count == 0 || mChannelV4.Count == 0
                || mChannelV5.Count == 0 || mChannelV6.Count == 0)
            {
                throw new Exception("EcgDongle6LeadsHelper.NormalizeData: No data to normalize");
            }

            // Leads is rebuilt from scratch, so a repeated call replaces earlier values rather
            // than appending to them.
            Leads.Clear();
            for (int i = 0; i < LEADS_COUNT; i++)
            {
                Leads.Add(new List<double>());
            }
            var count = GetMinCount();
            for (int i = 0; i < count; i++)
            {
                // Worked value: raw 1000, range max 2000, k 1 and b 0 give 1000 / 10000 = 0.1.
                // With b 0.05 and k 2 the result is 2 × 0.15 = 0.3. A zero range max yields
                // infinity or NaN rather than an exception, since the division is done in double.
                Leads[1].Add(mCalibrationData.CbrkII * (mChannelII[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbII));
                Leads[2].Add(mCalibrationData.CbrkIII * (mChannelIII[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbIII));
                Leads[6].Add(mCalibrationData.CbrkV1 * (mChannelV1[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV1));
                Leads[7].Add(mCalibrationData.CbrkV2 * (mChannelV2[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV2));
                Leads[8].Add(mCalibrationData.CbrkV3 * (mChannelV3[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV3));
                Leads[9].Add(mCalibrationData.CbrkV4 * (mChannelV4[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV4));
                Leads[10].Add(mCalibrationData.CbrkV5 * (mChannelV5[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV5));
                Leads[11].Add(mCalibrationData.CbrkV6 * (mChannelV6[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV6));
            }
        }

        /// <summary>
        /// Appends the computed leads 0, 3, 4 and 5 from the normalized slots 1 and 2. It must
        /// therefore run after NormalizeData, and only once per normalization, because these four
        /// slots are not cleared here.
        /// </summary>
        public override void CalculateData()
        {
            Logger.Info("Enter");

            if (Leads.Count < LEADS_COUNT)
            {
                throw new Exception("EcgDongle12LeadsHelper.CalculateData: No data to calculate");
            }

            var count = GetMinCount();
            for (var i = 0; i < count; i++)
            {
                for (int j = 0; j < LEADS_COUNT; j++)
                {
                    // Only j values 0, 3, 4 and 5 have a case; every other index falls through the
                    // switch and its list is left untouched.
                    switch (j)
                    {
                        case 0:
                            // Worked values with II 1.0 and III 0.4: slot 0 gets 0.6, slot 3 gets
                            // −1.0 + 0.2 = −0.8, slot 4 gets −0.4 + 0.5 = 0.1, and slot 5 gets
                            // 0.7. In slots 3 and 4 only the term after the plus sign is halved.
                            Leads[0].Add(Leads[1][i] - Leads[2][i]);
                            break;

                        case 3:
                            Leads[3].Add(-Leads[1][i] + Leads[2][i] / 2);
                            break;

                        case 4:
                            Leads[4].Add(-Leads[2][i] + Leads[1][i] / 2);
                            break;

                        case 5:
                            Leads[5].Add((Leads[1][i] + Leads[2][i]) / 2);
                            break;
                    }
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads gain and offset for II and III from EcgData at i, then skips 16 more bytes. Like
        /// sets 1 and 2, it advances i by exactly 48.
        /// </summary>
        private void CoefficientIndexSet0(ref int i)
        {
            Logger.Info("Enter");

            mCalibrationData.CbrkII = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbII = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrkIII = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbIII = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            i = i + 16;
        }

        /// <summary>
        /// Reads gain and offset pairs for V1, V2 and V3 in that order, six doubles in host byte
        /// order, advancing i by 48.
        /// </summary>
        private void CoefficientIndexSet1(ref int i)
        {
            Logger.Info("Enter");

            mCalibrationData.CbrkV1 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbV1 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrkV2 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbV2 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrkV3 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbV3 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;
        }

        /// <summary>
        /// Same layout as set 1, applied to V4, V5 and V6.
        /// </summary>
        private void CoefficientIndexSet2(ref int i)
        {
            Logger.Info("Enter");

            mCalibrationData.CbrkV4 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbV4 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrkV5 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbV5 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrkV6 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;

            mCalibrationData.CbrbV6 = BitConverter.ToDouble(EcgData, i);
            i = i + 8;
        }
        #endregion

        public override int GetLeadsCount()
        {
            return LEADS_COUNT;
        }

        /// <summary>
        /// Samples per lead after a parse, taken as the shortest channel length; the channels grow
        /// together during parsing, so this normally equals each one.
        /// </summary>
        public override int GetNumberOfSamples()
        {
            return GetMinCount();
        }

        public override void TestData(int mReadTimeSecs)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Taking the minimum keeps every index below the count valid for all eight lists in
        /// NormalizeData, CalculateData and CalculateLeads, even if their lengths differ.
        /// </summary>
        private int GetMinCount()
        {
            return Math.Min(Math.Min(Math.Min(Math.Min(
                            Math.Min(Math.Min(Math.Min(mChannelII.Count, mChannelIII.Count),
                                mChannelV1.Count), mChannelV2.Count), mChannelV3.Count),
                            mChannelV4.Count), mChannelV5.Count), mChannelV6.Count);
        }

        private ushort GetFrequency()
        {
            return 1000;
        }

        /// <summary>
        /// Returns how many packets were lost between two one-byte buffer numbers. A jump of two or
        /// more counts the numbers in between, so 5 then 8 gives 2. The same number or the next one
        /// gives 0, and a drop of exactly 255, from 255 to 0, also gives 0.
        /// </summary>
        private int CountMissingPackage(byte lBufferNumber, byte cBufferNumber)
        {
            var value = cBufferNumber - lBufferNumber;
            if (value > 1)
            {
                return value - 1;
            }
            // Any other drop counts as wrapping through 255 and 0: 254 then 1 gives 1 + 1 = 2, for
            // the missing 255 and 0, while 255 then 1 gives 1.
            if (value < 0 && value != -255)
            {
                return cBufferNumber + (255 - lBufferNumber);
            }
            return 0;
        }

        /// <summary>
        /// Converts one received packet straight into the caller's leads, which must hold at least
        /// twelve lists; each ECG packet appends three values to every one of them. Identificator
        /// packets are skipped, calibration packets update mCalibrationData and return, and unknown
        /// ids are logged and dropped. No gap filling happens here. ECG packets that arrive before
        /// calibration use the current coefficients, which are 1 and 0 for a channel never
        /// calibrated.
        /// </summary>
        public override void ParseRealTimeData(byte[] bytes, ref List<double>[] leads)
        {
            int dataCounter = 1; //Skip first byte - HID number
            var usbPackageId = bytes[dataCounter++];
            if (usbPackageId == USB_PACKAGE_ID_IDENTIFICATOR)
            {
                Logger.Debug("Skip identificator package");
                return;
            }
            else if (usbPackageId == USB_PACKAGE_ID_CALIBRATION)
            {
                Logger.Debug("---------------------------");
                Logger.Debug("Parsing calibration package");
                EcgDataRangeMax = BitConverter.ToUInt16(bytes, dataCounter);
                dataCounter += 5;  //boundary + reserved bytes

                var indexSet = bytes[dataCounter++];
                // Same byte layout as in the recorded parsers but written inline. An unknown index
                // set falls to the default case and is ignored instead of throwing.
                switch (indexSet)
                {
                    case USB_INDEX_SET_0:
                        mCalibrationData.CbrkII = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbII = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrkIII = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbIII = BitConverter.ToDouble(bytes, dataCounter);
                        break;

                    case USB_INDEX_SET_1:
                        mCalibrationData.CbrkV1 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbV1 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrkV2 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbV2 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrkV3 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbV3 = BitConverter.ToDouble(bytes, dataCounter);
                        break;

                    case USB_INDEX_SET_2:
                        mCalibrationData.CbrkV4 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbV4 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrkV5 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbV5 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrkV6 = BitConverter.ToDouble(bytes, dataCounter);
                        dataCounter += 8;

                        mCalibrationData.CbrbV6 = BitConverter.ToDouble(bytes, dataCounter);
                        break;

                    default:
                        break;
                }

                return;
            }
            else if (usbPackageId == USB_PACKAGE_ID_ECG)
            {
                // Skips the para12 byte; the stop flag in its bit 0 is not checked on this path.
                dataCounter++;
                var bufferNumber = bytes[dataCounter++];

                for (int i = 0; i < 3; i++)
                {
                    sample = BitConverter.ToInt16(bytes, dataCounter);

                    sampleII = mCalibrationData.CbrkII * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbII);
                    leads[1].Add(sampleII);
                    dataCounter += 2;

                    sample = BitConverter.ToInt16(bytes, dataCounter);
                    sampleIII = mCalibrationData.CbrkIII * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbIII);
                    leads[2].Add(sampleIII);
                    dataCounter += 2;


                    // Same derivations as CalculateLeads, computed from this frame's calibrated II
                    // and III, so leads 0 and 3 to 5 grow in step with leads 1 and 2.
                    leads[0].Add(sampleII - sampleIII);
                    leads[3].Add(-sampleII + sampleIII / 2);
                    leads[4].Add(-sampleIII + sampleII / 2);
                    leads[5].Add((sampleII + sampleIII) / 2);

                    sample = BitConverter.ToInt16(bytes, dataCounter);
                    leads[6].Add(mCalibrationData.CbrkV1 * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV1));
                    dataCounter += 2;

                    sample = BitConverter.ToInt16(bytes, dataCounter);
                    leads[7].Add(mCalibrationData.CbrkV2 * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV2));
                    dataCounter += 2;

                    sample = BitConverter.ToInt16(bytes, dataCounter);
                    leads[8].Add(mCalibrationData.CbrkV3 * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV3));
                    dataCounter += 2;

                    sample = BitConverter.ToInt16(bytes, dataCounter);
                    leads[9].Add(mCalibrationData.CbrkV4 * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV4));
                    dataCounter += 2;

                    sample = BitConverter.ToInt16(bytes, dataCounter);
                    leads[10].Add(mCalibrationData.CbrkV5 * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV5));
                    dataCounter += 2;

                    sample = BitConverter.ToInt16(bytes, dataCounter);
                    leads[11].Add(mCalibrationData.CbrkV6 * (sample / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV6));
                    dataCounter += 2;
                }
            }
            else
            {
                Logger.Warn("Unknow package id");
                return;
            }
        }

        private void FillMissingPackageEx(int missingCount, List<double>[] prevLeads, List<double>[] leads)
        {
            for (int i = 0; i < missingCount; i++)
            {
                for (int j = 0; j < leads.Length; j++)
                {
                    int iStep = 0;
                    int index = 1;
                    for (int k = 0; k < 3; k++)
                    {
                        var missingValue = (prevLeads[j][iStep] + leads[j][iStep]) / 2;
                        leads[j].Insert(index, missingValue);

                        iStep += 2;
                        index += 2;
                    }

                }
            }
        }

        /// <summary>
        /// Parses a whole recorded buffer and returns all 12 calibrated leads. NumberOfSamples
        /// comes from the channel lists, which hold this buffer only.
        /// </summary>
        public override EcgData ParseData(List<byte> bytes)
        {
            Logger.Info("Enter");

            var stopWatch = Stopwatch.StartNew();

            // Clearing must come before ParseDataInternal, which only appends.
            foreach (var channel in new[] { mChannelII, mChannelIII, mChannelV1, mChannelV2, mChannelV3, mChannelV4, mChannelV5, mChannelV6 })
                channel.Clear();
            ParseDataInternal(bytes.ToArray());
            // CalculateLeads reads the channel lists and mCalibrationData as the parse left them,
            // and does not touch the base Leads.
            double[][] parsed = CalculateLeads();

            EcgData data = new EcgData()
            {
                Waves = parsed,
                NumberOfSignals = LEADS_COUNT,
                SamplesPerSecond = SamplingFrequency,
                NumberOfSamples = GetMinCount()
            };

            Logger.Debug("Elapsed time(ms): {0}", stopWatch.ElapsedMilliseconds);

            return data;
        }

        /// <summary>
        /// Same packet handling as ParseData() with three differences: it reads the bytes argument,
        /// makes no length check, and returns as soon as the stop packet is stored. The buffer must
        /// be non-empty and a whole number of MaxPacketSize packets, since the loop stops only when
        /// the counter lands exactly on the end.
        /// </summary>
        private void ParseDataInternal(byte[] bytes)
        {
            Logger.Info("Enter");

            byte usbHidNumber = 0;
            byte usbPackageId = 0;
            int packageCount = 0;
            int dataCounter = 0;
            byte lastBufferNumber = 0;
            bool hasFirstPacket = true;

            do
            {
                usbHidNumber = bytes[dataCounter++];
                usbPackageId = bytes[dataCounter++];

                switch (usbPackageId)
                {
                    case USB_PACKAGE_ID_IDENTIFICATOR:
                        {
                            Logger.Debug("---------------------------");
                            Logger.Debug("Parsing identificator package");

                            Logger.Debug("HID: {0}", usbHidNumber);
                            Logger.Debug("PackageId: {0}", usbPackageId);

                            var serial = new byte[16];
                            Array.Copy(bytes, dataCounter, serial, 0, 16);
                            var chipDecimalSerialNumber = new BigInteger(serial);
                            Logger.Debug("ChipSerialNumber: {0}", chipDecimalSerialNumber);
                            dataCounter += 16;

                            var mcuCode = BitConverter.ToUInt32(bytes, dataCounter);
                            Logger.Debug("MicrocontrollerModelCode: {0}", mcuCode);
                            dataCounter += 4;

                            var loaderVersion = BitConverter.ToUInt32(bytes, dataCounter);
                            Logger.Debug("LoaderVersion: {0}", loaderVersion);
                            dataCounter += 4;

                            var firmwareVersion = BitConverter.ToUInt32(bytes, dataCounter);
                            Logger.Debug("FirmwareVersion: {0}", firmwareVersion);
                            dataCounter += 4;

                            var channels = bytes[dataCounter++];
                            Logger.Debug("Channels: {0}", channels);

                            packageCount++;
                            for (; dataCounter < MaxPacketSize * packageCount; dataCounter++);

                            Logger.Debug("Identificator package ({0}) finished", packageCount);
                            Logger.Debug("----------------------------");
                        }
                        break;

                    case USB_PACKAGE_ID_CALIBRATION:
                        {
                            Logger.Debug("---------------------------");
                            Logger.Debug("Parsing calibration package");

                            Logger.Debug("HID: {0}", usbHidNumber);
                            Logger.Debug("PackageId: {0}", usbPackageId);

                            EcgDataRangeMax = BitConverter.ToUInt16(bytes, dataCounter);
                            Logger.Debug("ECG data range max: {0}", EcgDataRangeMax);
                            dataCounter += 2;

                            dataCounter += 3;  //зарезервированные байты

                            var indexSet = bytes[dataCounter++];
                            Logger.Debug("IndexSet:{0}", indexSet);

                            switch (indexSet)
                            {
                                case USB_INDEX_SET_0:
                                    mCalibrationData.CbrkII = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbII = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrkIII = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbIII = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    // Set 0 carries four doubles; skipping 16 more bytes makes
                                    // every index set consume 48 bytes.
                                    dataCounter += 16;
                                    break;

                                case USB_INDEX_SET_1:
                                    mCalibrationData.CbrkV1 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbV1 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrkV2 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbV2 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrkV3 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbV3 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;
                                    break;

                                case USB_INDEX_SET_2:
                                    mCalibrationData.CbrkV4 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbV4 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrkV5 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbV5 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrkV6 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;

                                    mCalibrationData.CbrbV6 = BitConverter.ToDouble(bytes, dataCounter);
                                    dataCounter += 8;
                                    break;

                                default:
                                    throw new Exception("EcgDongle12LeadsHelper.ParseData: Unknown Index Set");
                            }

                            Logger.Debug("EcgDongle12LeadsHelper.ParseData: Calibration data: {0}", mCalibrationData.ToString());

                            packageCount++;
                            for (; dataCounter < MaxPacketSize * packageCount; dataCounter++);

                            Logger.Debug("Calibration package ({0}) finished", packageCount);
                            Logger.Debug("----------------------------");
                        }
                        break;

                    case USB_PACKAGE_ID_ECG:
                        {
                            var para12 = bytes[dataCounter++];
                            var bufferNumber = bytes[dataCounter++];

                            for (int i = 0; i < 3; i++)
                            {
                                var sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelII.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelIII.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelV1.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelV2.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelV3.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelV4.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelV5.Add(sample);
                                dataCounter += 2;

                                sample = BitConverter.ToInt16(bytes, dataCounter);
                                mChannelV6.Add(sample);
                                dataCounter += 2;
                            }

                            // For the first ECG packet, a buffer number above 1 becomes its own
                            // baseline, and 0 or 1 compared with the initial 0 counts no loss. Gap
                            // filling therefore never runs before two packets are stored.
                            if (hasFirstPacket && bufferNumber > 1 && lastBufferNumber == 0)
                            {
                                lastBufferNumber = bufferNumber;
                            }
                            hasFirstPacket = false;


                            // Runs after the current samples are appended, because
                            // FillMissingPackage needs the previous packet and the current packet
                            // at the end of each channel.
                            var missingCount = CountMissingPackage(lastBufferNumber, bufferNumber);
                            if (missingCount > 0)
                            {
                                FillMissingPackage(missingCount);
                            }
                            lastBufferNumber = bufferNumber;

                            packageCount++;
                            for (; dataCounter < this.MaxPacketSize * packageCount; dataCounter++);

                            // Returning here ends parsing with the stop packet's samples kept; any
                            // later packets in the buffer are ignored.
                            if ((para12 & 1) == 0)
                            {
                                Logger.Debug("Last package before stop");
                                return;
                            }
                        }
                        break;

                    default:
                        throw new Exception("EcgDongle12LeadsHelper.ParseData: Unknown package identificator");
                }

            } while (dataCounter != bytes.Length);
            Logger.Debug("Parse data finished");
        }

        /// <summary>
        /// Allocates twelve arrays of GetMinCount() length, indexed [lead][sample], and fills them
        /// all in one pass. It uses the same conversion and derived-lead formulas as NormalizeData
        /// and CalculateData but returns a new array on each call.
        /// </summary>
        private double[][] CalculateLeads()
        {
            Logger.Info("Enter");

            var count = GetMinCount();
            double[][] leads = new double[LEADS_COUNT][];
            for (int i = 0; i < leads.Length; i++)
            {
                leads[i] = new double[count];
            }

            for (int i = 0; i < count; i++)
            {
                // Calibrated II and III are computed once per sample because leads 0 to 5 are all
                // built from them.
                var sampleII = mCalibrationData.CbrkII * (mChannelII[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbII);
                var sampleIII = mCalibrationData.CbrkIII * (mChannelIII[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbIII);
                for (int j = 0; j < LEADS_COUNT; j++)
                {
                    switch (j)
                    {
                        case 0:
                            leads[0][i] = sampleII - sampleIII;
                            break;

                        case 1:
                            leads[1][i] = sampleII;
                            break;

                        case 2:
                            leads[2][i] = sampleIII;
                            break;

                        case 3:
                            leads[3][i] = -sampleII + sampleIII / 2;
                            break;

                        case 4:
                            leads[4][i] = -sampleIII + sampleII / 2;
                            break;

                        case 5:
                            leads[5][i] = (sampleII + sampleIII) / 2;
                            break;

                        case 6:
                            leads[6][i] = mCalibrationData.CbrkV1 * (mChannelV1[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV1);
                            break;

                        case 7:
                            leads[7][i] = mCalibrationData.CbrkV2 * (mChannelV2[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV2);
                            break;

                        case 8:
                            leads[8][i] = mCalibrationData.CbrkV3 * (mChannelV3[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV3);
                            break;

                        case 9:
                            leads[9][i] = mCalibrationData.CbrkV4 * (mChannelV4[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV4);
                            break;

                        case 10:
                            leads[10][i] = mCalibrationData.CbrkV5 * (mChannelV5[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV5);
                            break;

                        case 11:
                            leads[11][i] = mCalibrationData.CbrkV6 * (mChannelV6[i] / (double)(EcgDataRangeMax * USB_FREQ_MULTI) + mCalibrationData.CbrbV6);
                            break;
                    }
                }
            }

            return leads;
        }

        /// <summary>
        /// Resets only mLastPackage; channel lists, calibration coefficients and the missing-packet
        /// count keep their values.
        /// </summary>
        public override void Clear()
        {
            mLastPackage = null;
        }

        #region Structures

        /// <summary>
        /// Gains default to 1 and offsets to 0, so before calibration a sample converts to raw /
        /// (EcgDataRangeMax × USB_FREQ_MULTI).
        /// </summary>
        private class CalibrationData
        {
            public double CbrkII { get; set; } = 1;
            public double CbrbII { get; set; }
            public double CbrkIII { get; set; } = 1;
            public double CbrbIII { get; set; }
            public double CbrkV1 { get; set; } = 1;
            public double CbrbV1 { get; set; }
            public double CbrkV2 { get; set; } = 1;
            public double CbrbV2 { get; set; }
            public double CbrkV3 { get; set; } = 1;
            public double CbrbV3 { get; set; }
            public double CbrkV4 { get; set; } = 1;
            public double CbrbV4 { get; set; }
            public double CbrkV5 { get; set; } = 1;
            public double CbrbV5 { get; set; }
            public double CbrkV6 { get; set; } = 1;
            public double CbrbV6 { get; set; }

            /// <summary>
            /// JSON form of the coefficients, written to the debug log after each calibration
            /// packet.
            /// </summary>
            public override string ToString()
            {
                return JsonHelper.ToJson(this);
            }
        }

        private class PackageObj
        {
            public byte BufferNumber { get; private set; }
            public List<double>[] Leads { get; private set; }

            public PackageObj(byte bufferNumber, List<double>[] leads)
            {
                BufferNumber = bufferNumber;
                Leads = leads;
            }
        }

        #endregion
    }
}
