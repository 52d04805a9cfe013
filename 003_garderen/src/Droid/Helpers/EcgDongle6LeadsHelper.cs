/*
 * Turns the byte stream of a six-lead USB ECG dongle into six lead waveforms. The dongle sends two
 * measured channels, leads II and III. Each calibration package sets the scale coefficients, the
 * range maximum, the averaging count and the sampling frequency, and each ECG package carries 15
 * sample pairs. ParseData walks a whole buffer of packages, appends the pairs to two channel
 * lists, then derives all six leads from those lists. ParseRealTimeData handles one package per
 * call and appends derived values straight into lists the caller owns. Both paths need a
 * calibration package before the first ECG package, because scaling reads the stored calibration.
 */
using System;
using System.Collections.Generic;
using garderen.Domain;

namespace garderen.Droid.Helpers
{
    public class EcgDongle6LeadsHelper : EcgDongleBase
    {
        /// <summary>
        /// Second byte of both the start and the stop command package, after the HID byte.
        /// </summary>
        private const byte USB_START_STOP_COMMAND_CODE = 0x5;

        private const byte USB_START_COMMAND_REJECT = 0x0;

        /// <summary>
        /// Byte length of a start command: HID, command code, control, reject byte and the
        /// eight-byte access key, so 1 + 1 + 1 + 1 + 8 = 12.
        /// </summary>
        private const int USB_START_COMMAND_LENGTH = 12;

        private const byte USB_CONTROL_STOP = 0x0;

        /// <summary>
        /// The control values 0x1, 0x2, 0x4 and 0x8 are separate bits, so the start command ORs
        /// them into 0x0F. The stop command sends 0x0, with no bit set.
        /// </summary>
        private const byte USB_CONTROL_SCAN = 0x1;

        private const byte USB_CONTROL_REJECTION = 0x2;

        private const byte USB_CONTROL_MEDIAN = 0x4;

        private const byte USB_CONTROL_AVERAGE = 0x8;

        private const byte USB_REJECTION_FREQUENCY_50HZ = 0x0;

        private const byte USB_REJECTION_FREQUENCY_60HZ = 0x1;

        /// <summary>
        /// Second byte of each incoming package; it selects the parse branch, and any other value
        /// makes both parsers throw.
        /// </summary>
        private const byte USB_PACKAGE_ID_CALIBRATION = 0x1;

        private const byte USB_PACKAGE_ID_ECG = 0x2;

        /// <summary>
        /// Sets both the number of rows in the returned wave matrix and the number of lists that
        /// ParseRealTimeData writes into.
        /// </summary>
        private const int LEADS_COUNT = 6;

        /// <summary>
        /// Null until the first calibration package is parsed. Scaling in CalculateLeads and
        /// ParseRealTimeData dereferences it, so an ECG package that arrives before any calibration
        /// package raises a NullReferenceException.
        /// </summary>
        private CalibrationData mCalibrationData;

        /// <summary>
        /// Raw lead II counts, appended in step with mChannel3 so both lists keep the same length.
        /// No code here removes entries, so each ParseData call works over everything gathered
        /// since construction.
        /// </summary>
        private readonly List<short> mChannel2 = new List<short>();

        private readonly List<short> mChannel3 = new List<short>();

        public EcgDongle6LeadsHelper()
        {
            // Default rate, used until a calibration package supplies the dongle's own sampling
            // frequency.
            SamplingFrequency = 1000;
        }

        /// <summary>
        /// Builds the 12-byte start package; its control byte 0x0F turns on scanning, rejection,
        /// median and averaging together.
        /// </summary>
        public override byte[] CreateStartCommandPackage()
        {
            garderen.Helpers.Logger.Info("Enter");

            var package = new List<byte>();
            package.Add(USB_HID);
            package.Add(USB_START_STOP_COMMAND_CODE);
            package.Add(USB_CONTROL_SCAN | USB_CONTROL_REJECTION | USB_CONTROL_AVERAGE | USB_CONTROL_MEDIAN);
            package.Add(USB_START_COMMAND_REJECT);
            // BitConverter follows the host byte order, so the key is reversed on big-endian
            // hosts. The key therefore always goes out least significant byte first.
            var access_key = BitConverter.GetBytes(USB_ACCESS_KEY);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(access_key);
            package.AddRange(access_key);

            return package.ToArray();
        }

        /// <summary>
        /// Uses the same layout as the start package, but with control 0x0, which sets none of the
        /// scan or filter bits.
        /// </summary>
        public override byte[] CreateStopCommandPackage()
        {
            garderen.Helpers.Logger.Info("Enter");

            var package = new List<byte>();
            package.Add(USB_HID);
            package.Add(USB_START_STOP_COMMAND_CODE);
            package.Add(USB_CONTROL_STOP);
            package.Add(USB_START_COMMAND_REJECT);
            package.AddRange(BitConverter.GetBytes(USB_ACCESS_KEY));

            return package.ToArray();
        }

        public override void ParseData()
        {
            garderen.Helpers.Logger.Info("Enter");
        }

        /// <summary>
        /// Appends this buffer's samples to the channel lists, then derives the six leads from the
        /// whole accumulated lists. NumberOfSamples is the same Min that sizes each wave row.
        /// </summary>
        public override EcgData ParseData(List<byte> bytes)
        {
            garderen.Helpers.Logger.Info("Enter");

            var elapsed = System.Diagnostics.Stopwatch.StartNew();
            // Any exception from an unknown package or a short buffer passes straight to the
            // caller.
            ParseDataInternal(bytes.ToArray());

            double[][] waves = CalculateLeads();
            var data = new EcgData
            {
                Waves = waves,
                NumberOfSignals = LEADS_COUNT,
                SamplesPerSecond = SamplingFrequency,
                NumberOfSamples = Math.Min(mChannel2.Count, mChannel3.Count)
            };

            garderen.Helpers.Logger.Debug("Elapsed time(ms): {0}", elapsed.ElapsedMilliseconds);
            return data;
        }

        /// <summary>
        /// Reads packages back to back from offset 0. It stops when j lands exactly on the buffer
        /// end, or when an ECG package has bit 0 of its control byte clear. The do-while reads
        /// three header bytes before any length check, so an empty buffer throws
        /// IndexOutOfRangeException.
        /// </summary>
        private void ParseDataInternal(byte[] bytes)
        {
            garderen.Helpers.Logger.Info("Enter - Bytes length: {0}", bytes.Length);

            byte hid = 0;
            byte packageId = 0;
            byte control = 0;
            short sample = 0;
            // Number of packages consumed so far; the calibration branch multiplies it by
            // MaxPacketSize to find where the current package ends.
            int count = 0;
            int j = 0;

            do
            {
                hid = bytes[j++];
                packageId = bytes[j++];
                control = bytes[j++];

                if (packageId == USB_PACKAGE_ID_CALIBRATION)
                {
                    garderen.Helpers.Logger.Debug("---------------------------");
                    garderen.Helpers.Logger.Debug("Parsing calibration package");
                    garderen.Helpers.Logger.Debug("HID: {0}", hid);
                    garderen.Helpers.Logger.Debug("PackageId: {0}", packageId);
                    garderen.Helpers.Logger.Debug("Control: {0}", control);

                    // Calibration payload after the four-byte header: two doubles at offsets 4 and
                    // 12, the minimum and maximum millivolt range at 20 and 22, the range maximum
                    // at 24, a control byte at 26, the averaging count at 27 and the sampling
                    // frequency at 28. The fields end at offset 30.
                    byte reserved = bytes[j++];
                    // An existing calibration object is reused and overwritten field by field, so
                    // a later calibration package replaces every stored value.
                    if (mCalibrationData == null)
                        mCalibrationData = new CalibrationData();
                    mCalibrationData.SecondLeadCalibration = BitConverter.ToDouble(bytes, j);
                    garderen.Helpers.Logger.Debug("2nd lead calibration coefficient: {0}", mCalibrationData.SecondLeadCalibration);
                    j += 8;
                    mCalibrationData.ThirdLeadCalibration = BitConverter.ToDouble(bytes, j);
                    garderen.Helpers.Logger.Debug("3rd lead calibration coefficient: {0}", mCalibrationData.ThirdLeadCalibration);
                    j += 8;
                    ushort minRangeMilliVolt = BitConverter.ToUInt16(bytes, j);
                    j += 2;
                    ushort maxRangeMilliVolt = BitConverter.ToUInt16(bytes, j);
                    j += 2;
                    // Divisor in lead scaling, together with SamplesForAveraging.
                    EcgDataRangeMax = BitConverter.ToUInt16(bytes, j);
                    garderen.Helpers.Logger.Debug("ECG data range max: {0}", EcgDataRangeMax);
                    j += 2;
                    byte controlByte = bytes[j++];
                    mCalibrationData.SamplesForAveraging = bytes[j++];
                    garderen.Helpers.Logger.Debug("Number of samples for averaging: {0}", mCalibrationData.SamplesForAveraging);
                    SamplingFrequency = BitConverter.ToUInt16(bytes, j);
                    garderen.Helpers.Logger.Debug("Sampling frequency (Hz): {0}", SamplingFrequency);

                    j += 2;
                    count++;
                    // Advances j to count * MaxPacketSize, which is the end of this package when
                    // every package so far took MaxPacketSize bytes. With MaxPacketSize 64 and a
                    // calibration package first, j moves from 30 to 64.
                    for (; j < count * MaxPacketSize; j++)
                    {
                        // skip extra bytes
                    }

                    garderen.Helpers.Logger.Debug("Calibration package finished");
                    garderen.Helpers.Logger.Debug("----------------------------");
                }
                else if (packageId == USB_PACKAGE_ID_ECG)
                {
                    // ECG payload: after the four-byte header come 15 interleaved pairs of 16-bit
                    // samples, lead II then lead III. The package therefore spans 4 + 15 * 4 = 64
                    // bytes, with no padding step.
                    byte reserved = bytes[j++];
                    for (int i = 0; i < 15; i++)
                    {
                        sample = BitConverter.ToInt16(bytes, j);
                        mChannel2.Add(sample);
                        j += 2;
                        sample = BitConverter.ToInt16(bytes, j);
                        mChannel3.Add(sample);
                        j += 2;
                    }
                    count++;
                    // A clear bit 0 ends parsing at once, so any bytes after this package stay
                    // unread and the finish log line is skipped.
                    if ((control & 1) == 0)
                    {
                        // The last package before stop
                        garderen.Helpers.Logger.Info("Last package before stop");
                        return;
                    }
                }
                else
                {
                    // An unknown identifier aborts the rest of the buffer; samples already
                    // appended from earlier packages stay in the channel lists.
                    throw new Exception("EcgDongle6LeadsHelper.ParseData: Unknown package identificator");
                }
            } while (j != bytes.Length);

            garderen.Helpers.Logger.Info("Parse data finished");
        }

        /// <summary>
        /// Scales each raw pair to lead II and III values and builds six rows of equal length.
        /// Scaling is raw * coefficient / (EcgDataRangeMax * SamplesForAveraging). For example, raw
        /// 2000, coefficient 5.0, range maximum 1000 and averaging 4 give 2000 * 5.0 / 4000 = 2.5.
        /// A zero range maximum or averaging count makes the divisor 0 and yields infinities or
        /// NaN.
        /// </summary>
        private double[][] CalculateLeads()
        {
            garderen.Helpers.Logger.Info("Enter");

            int samplesNumber = Math.Min(mChannel2.Count, mChannel3.Count);
            var leads = new double[LEADS_COUNT][];
            for (int i = 0; i < leads.Length; ++i)
            {
                leads[i] = new double[samplesNumber];
            }
            for (int i = 0; i < samplesNumber; i++)
            {
                double sampleII = mChannel2[i] * mCalibrationData.SecondLeadCalibration / (EcgDataRangeMax * mCalibrationData.SamplesForAveraging);
                double sampleIII = mChannel3[i] * mCalibrationData.ThirdLeadCalibration / (EcgDataRangeMax * mCalibrationData.SamplesForAveraging);
                // The rows follow the standard limb-lead relations, with II and III measured: I =
                // II − III, aVR = −(I + II)/2, aVL = I − II/2 and aVF = II − I/2, which expand to
                // the formulas below. For II = 1.0 and III = 0.4 the six values are 0.6, 1.0, 0.4,
                // −0.8, 0.1 and 0.7.
                for (int j = 0; j < LEADS_COUNT; j++)
                {
                    if (j == 0) leads[j][i] = sampleII - sampleIII;    // II-III
                    if (j == 1) leads[j][i] = sampleII;                // II
                    if (j == 2) leads[j][i] = sampleIII;               // III
                    if (j == 3) leads[j][i] = -sampleII + sampleIII / 2; // -II+III/2
                    if (j == 4) leads[j][i] = -sampleIII + sampleII / 2; // -III+II/2
                    if (j == 5) leads[j][i] = (sampleII + sampleIII) / 2;   // (II+III)/2
                }
            }

            return leads;
        }

        public override void NormalizeData()
        {
            garderen.Helpers.Logger.Info("Enter");
        }

        public override void CalculateData()
        {
            garderen.Helpers.Logger.Info("Enter");
        }

        public override int GetLeadsCount()
        {
            return LEADS_COUNT;
        }

        /// <summary>
        /// The channel lists grow in pairs, so their counts match; the Min mirrors the row length
        /// used in CalculateLeads.
        /// </summary>
        public override int GetNumberOfSamples()
        {
            return Math.Min(mChannel2.Count, mChannel3.Count);
        }

        public override void TestData(int mReadTimeSecs)
        {
            garderen.Helpers.Logger.Debug("Enter");
        }

        /// <summary>
        /// Handles exactly one package per call, starting at offset 0 of bytes, with the same
        /// layouts as ParseDataInternal. It appends derived values straight to leads, so leads
        /// needs at least six non-null lists. Nothing goes into the channel lists, so
        /// GetNumberOfSamples does not count these samples.
        /// </summary>
        public override void ParseRealTimeData(byte[] bytes, ref List<double>[] leads)
        {
            byte packageId = 0;
            double sampleII = 0;
            double sampleIII = 0;
            int j = 0;

            byte hid = bytes[j++];
            packageId = bytes[j++];
            byte control = bytes[j++];

            if (packageId == USB_PACKAGE_ID_CALIBRATION)
            {
                garderen.Helpers.Logger.Debug("Parsing calibration package");

                byte reserved = bytes[j++];
                // Unlike the buffered path, a new object replaces the previous calibration
                // entirely.
                mCalibrationData = new CalibrationData();
                mCalibrationData.SecondLeadCalibration = BitConverter.ToDouble(bytes, j);
                j += 8;
                mCalibrationData.ThirdLeadCalibration = BitConverter.ToDouble(bytes, j);
                j += 8;
                ushort minRangeMilliVolt = BitConverter.ToUInt16(bytes, j);
                j += 2;
                ushort maxRangeMilliVolt = BitConverter.ToUInt16(bytes, j);
                j += 2;
                EcgDataRangeMax = BitConverter.ToUInt16(bytes, j);
                j += 2;
                byte controlByte = bytes[j++];
                mCalibrationData.SamplesForAveraging = bytes[j++];
                SamplingFrequency = BitConverter.ToUInt16(bytes, j);
                j += 2;
                for (int i = j; i < MaxPacketSize; i++)
                {
                    // skip extra bytes
                }
            }
            else if (packageId == USB_PACKAGE_ID_ECG)
            {
                byte reserved = bytes[j++];
                // Each of the 15 pairs adds one value to every lead list, so one ECG package grows
                // each list by 15.
                for (int i = 0; i < 15; i++)
                {
                    Int16 rawII = BitConverter.ToInt16(bytes, j);
                    j += 2;
                    sampleII = rawII * mCalibrationData.SecondLeadCalibration / (EcgDataRangeMax * mCalibrationData.SamplesForAveraging);
                    Int16 rawIII = BitConverter.ToInt16(bytes, j);
                    j += 2;
                    sampleIII = rawIII * mCalibrationData.ThirdLeadCalibration / (EcgDataRangeMax * mCalibrationData.SamplesForAveraging);
                    leads[0].Add(sampleII - sampleIII);
                    leads[1].Add(sampleII);
                    leads[2].Add(sampleIII);
                    leads[3].Add(-sampleII + sampleIII / 2);   // -II+III/2
                    leads[4].Add(-sampleIII + sampleII / 2);   // -III+II/2
                    leads[5].Add((sampleII + sampleIII) / 2);  // (II+III)/2
                }
            }
            else
            {
                throw new Exception("EcgDongle6LeadsHelper.ParseData: Unknown package identificator");
            }

        }

        public override void Clear()
        {
        }

        /// <summary>
        /// Per-dongle scaling values taken from a calibration package. SamplesForAveraging is a
        /// byte, so that factor of the divisor ranges from 0 to 255.
        /// </summary>
        class CalibrationData
        {
            public double SecondLeadCalibration { get; set; }

            public double ThirdLeadCalibration { get; set; }

            public byte SamplesForAveraging { get; set; }
        }
    }
}
