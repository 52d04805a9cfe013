/*
 * Writes the measurement's patient demographics and ECG waves to a file in SCP-ECG format on a
 * background task. Export fills the demographics from the patient, then GetSignals builds the lead
 * set, where SetSignals turns each wave into scaled shorts and tags it with a lead type from
 * mLeadTypeDic. Any exception, including a failed signal set, is logged and swallowed, so the
 * returned task completes normally; OnExportCompleted fires only when the write reports 0.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Communication.IO.Tools;
using ECGConversion;
using ECGConversion.ECGDemographics;
using ECGDemographics = ECGConversion.ECGDemographics;
using ECGConversion.ECGSignals;
using garderen.Domain;
using garderen.Helpers;

namespace garderen.Droid.Helpers
{
    /// <summary>
    /// Helper to export measured ecg data (usually from EcgRealTimeHelper) to SCP ecg file.
    /// </summary>
    public class EcgScpHelper : EcgExportHelper
    {
        private const double RHYTHM_AVM = 0.001; //Millivolts/LSB of the rhythm data
        private const string SCP_ECG_FORMAT = "SCP-ECG";
        readonly Dictionary<int, int> mLeadTypeDic;

        public EcgScpHelper(Measurement measurement, EcgData ecgData) : base(null, measurement, ecgData, null, false, 0)
        {
            // Maps a wave's 1-based position to the numeric LeadType value, e.g. the third wave
            // gets 61; only positions 1 to 12 exist, so a thirteenth wave throws
            // KeyNotFoundException, which Export catches and logs.
            mLeadTypeDic = new Dictionary<int, int>
            {
                {1, 1},
                {2, 2},
                {3, 61},
                {4, 62},
                {5, 63},
                {6, 64},
                {7, 3},
                {8, 4},
                {9, 5},
                {10, 6},
                {11, 7},
                {12, 8},
            };
        }

        public override Task Export(string path)
        {
            return Task.Run(() =>
            {
                var stopwatch = Stopwatch.StartNew();
                try
                {
                    var scpFormat = ECGConverter.Instance.getFormat(SCP_ECG_FORMAT);
                    scpFormat.Demographics.Init();

                    User user = mMeasurement.Patient;
                    // An empty or null Id becomes "UNKNOWN".
                    scpFormat.Demographics.PatientID = !string.IsNullOrEmpty(user.Id) ? (user.Id.ToString()) : "UNKNOWN";
                    scpFormat.Demographics.FirstName = user.FirstName;
                    scpFormat.Demographics.LastName = user.LastName;

                    // Casts the app's sex value plus one to the library enum, so 0 becomes 1.
                    scpFormat.Demographics.Gender = (ECGDemographics.Sex)((int)user.UserInfo.Sex + 1);
                    // Convert.ToUInt16 throws OverflowException for negative values or ones above
                    // 65535, which aborts the export through the catch.
                    scpFormat.Demographics.setPatientAge(Convert.ToUInt16(user.GetAge()), ECGDemographics.AgeDefinition.Years);
                    scpFormat.Demographics.setPatientWeight(Convert.ToUInt16(user.UserInfo.Weight), ECGDemographics.WeightDefinition.Kilogram);
                    scpFormat.Demographics.setPatientHeight(Convert.ToUInt16(user.UserInfo.Height), ECGDemographics.HeightDefinition.Centimeters);
                    scpFormat.Demographics.PatientBirthDate = new ECGDemographics.Date(Convert.ToUInt16(user.BirthDate.Year), (byte)user.BirthDate.Month, (byte)user.BirthDate.Day);
                    scpFormat.Demographics.TimeAcquisition = mMeasurement.Date;

                    ECGDemographics.AcquiringDeviceID acquiringDevice = new ECGDemographics.AcquiringDeviceID(true);
                    BytesTool.writeString("MYDEVI", acquiringDevice.ModelDescription, 0, acquiringDevice.ModelDescription.Length);
                    scpFormat.Demographics.AcqMachineID = acquiringDevice;

                    // A non-zero result from setSignals is turned into an exception, so the catch
                    // logs it and no file is opened.
                    var result = scpFormat.Signals.setSignals(GetSignals());
                    if (result != 0)
                    {
                        throw new Exception("Set Signals failed!");
                    }
                    Stream stream = File.OpenWrite(path);
                    result = scpFormat.Write(stream);
                    stream.Close();
                    // A non-zero Write result skips the completion event without any log entry.
                    if (result == 0)
                    {
                        OnExportCompleted(new EventArgs());
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, "");
                }
                finally
                {
                    Logger.Info("Elapsed time (ms): {0}", stopwatch.ElapsedMilliseconds);
                }
            });
        }

        Signals GetSignals()
        {
            var signals = new Signals
            {
                NrLeads = (byte)mEcgData.NumberOfSignals,
                RhythmSamplesPerSecond = mEcgData.SamplesPerSecond,
                RhythmAVM = RHYTHM_AVM // Millivolts/LSB of the rhythm data
            };
            SetSignals(signals, mEcgData.Waves);
            return signals;
        }

        void SetSignals(Signals signals, double[][] waves)
        {
            // Builds one Signal per wave; RhythmEnd is an inclusive last index, so a 5000-sample
            // wave spans 0 to 4999.
            Signal[] ecgSignals = new Signal[waves.Length];

            for (int i = 0; i < waves.Length; i++)
            {
                short[] wave = ConvertToShorts(mEcgData.Waves[i]);
                ecgSignals[i] = new Signal
                {
                    Type = GetLeadType(i + 1),
                    Rhythm = wave,
                    RhythmStart = 0,
                    RhythmEnd = wave.Length - 1,
                };
            }

            signals.SetLeads(ecgSignals);
        }

        LeadType GetLeadType(int leadIndex)
        {
            return (LeadType)mLeadTypeDic[leadIndex];
        }

        short[] ConvertToShorts(double[] v)
        {
            short[] shorts = new short[v.Length];
            for (int i = 0; i < v.Length; i++)
            {
                // Scales by 1000 and truncates toward zero, so 1.2345 becomes 1234; with
                // RHYTHM_AVM at 0.001, each unit is one microvolt of a millivolt input, and only
                // inputs within about ±32.767 fit a short.
                shorts[i] = (short)(v[i] * 1000);
            }

            return shorts;
        }
    }
}
