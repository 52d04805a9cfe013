/*
 * Turns the raw bytes of a notified characteristic into medical readings and reports them to an
 * IBluetoothParserCallback. BluetoothParser holds the context and callback, and each subclass
 * implements Parse for one device type. Parse looks up its MeasurementType objects in SharedData
 * by fixed IDs, then calls the callback in a fixed order: progress, display strings, and for a
 * final result OnBluetoothParserFinished with a dictionary keyed by those types. The blood
 * pressure parser handles both live cuff-pressure packets and final result packets, while the
 * glucose/cholesterol parser handles one result packet.
 */
using System;
using Android.Content;
using Android.Bluetooth;
using Android.Nfc;
using System.Collections;
using garderen.Helpers;
using garderen.Domain;
using System.Collections.Generic;
using garderen.Droid.Interfaces;

namespace garderen.Droid.Bluetooth
{
    public class BloodPressureParser : BluetoothParser
    {
        /// <summary>
        /// Last progress value sent to the callback; it is recomputed on every packet.
        /// </summary>
        protected int mProgress;

        public BloodPressureParser(Context context, IBluetoothParserCallback callback) : base(context, callback)
        {
        }

        public override void Parse(BluetoothGattCharacteristic characteristic)
        {
            Logger.Info("Enter");

            var data = characteristic.GetValue();
            // The types are looked up again on each Parse call, and the same objects become the
            // dictionary keys reported at the end.
            var measurementTypeSystolic = SharedData.GetMeasurementTypeByID("491998cc-8b4f-4e84-8c51-1c2485fb1846");
            var measurementTypeDiastolic = SharedData.GetMeasurementTypeByID("3d5837ed-5959-4f93-bcd5-7b767a313bb3");
            var measurementTypeHeartRate = SharedData.GetMeasurementTypeByID("fb84197c-b83e-451e-afd1-68ad04c1b7e7");

            // A two-byte packet is treated as a live cuff reading, with byte 0 as a flag and byte
            // 1 as the pressure; it is only displayed and never finishes the parse.
            if (data.Length == 2)
            {
                var flag = data[0];
                var pressure = Convert.ToDecimal(data[1]);

                Logger.Info("flag: {0}, pressure: {1}", flag, pressure);

                // Scales the 0–255 pressure byte to a percentage; for example 128 * 100 / 255 =
                // 50.196, which Convert.ToInt32 rounds to 50.
                mProgress = Convert.ToInt32(pressure * 100 / (decimal)255.0);
                mCallback.OnBluetoothParserProgress(mProgress, 500, (int)BluetoothHelper.ProgressType.Indeterminate);

                decimal pressureValue = measurementTypeSystolic.ConvertValue(pressure);

                string stringValue = string.Format("{0} {1}", pressureValue.ToString("#,0.##"), measurementTypeSystolic.GetMeasurementUnit());
                // The first display slot is left null, so only the second slot shows the live
                // pressure.
                mCallback.OnBluetoothParserShowValues(null, 0, stringValue, Android.Resource.Style.TextAppearanceLarge);
            }
            else
            {
                // BitArray index 0 is the lowest bit of data[0], so all flags below come from the
                // first byte; bit 1 is not read.
                BitArray bits = new BitArray(data);

                // With an empty packet every flag falls back to false instead of reading from an
                // empty BitArray.
                var isKPA = data.Length > 0 ? bits.Get(0) : false;
                var hasPulseRate = data.Length > 0 ? bits.Get(2) : false;
                var hasUserID = data.Length > 0 ? bits.Get(3) : false;
                var hasStatus = data.Length > 0 ? bits.Get(4) : false;
                var isTestingData = data.Length > 0 ? bits.Get(5) : false;
                //bits.Get(6) reserved bit
                //bits.Get(7) reserved bit

                decimal systolic = data.Length > 2 ? Convert.ToDecimal(((data[1] << 8) | data[2])) : decimal.Zero;
                // Each field is a big-endian 16-bit pair, and a field the packet is too short to
                // hold stays zero; for example data[3]=0x00 and data[4]=0x50 give a diastolic of
                // 80.
                decimal diastolic = data.Length > 4 ? Convert.ToDecimal(((data[3] << 8) | data[4])) : decimal.Zero;
                decimal map = data.Length > 6 ? Convert.ToDecimal(((data[5] << 8) | data[6])) : decimal.Zero;
                decimal pulse = data.Length > 8 ? Convert.ToDecimal(((data[7] << 8) | data[8])) : decimal.Zero;
                // The user ID is a single byte at index 9; it is only logged.
                byte userID = data.Length > 9 ? data[9] : (byte)0x00;
                decimal measurementStatus = data.Length > 11 ? Convert.ToDecimal(((data[10] << 8) | data[11])) : decimal.Zero;

                Logger.Info("isKPA: {0}, hasPulseRate: {1}, hasUserID: {2}, hasStatus: {3}, isTestingData: {4}", isKPA, hasPulseRate, hasUserID, hasStatus, isTestingData);
                Logger.Info("systolic: {0}, diastolic: {1}, map: {2}, pulse: {3}, userID: {4}, measurementStatus: {5}", systolic, diastolic, map, pulse, userID, measurementStatus);

                // Only systolic and diastolic are converted from kPa to mmHg; MAP and pulse keep
                // their raw values.
                if (isKPA)
                {
                    systolic = ConvertHelper.KPAToMMHg(systolic);
                    diastolic = ConvertHelper.KPAToMMHg(diastolic);
                }

                mProgress = 100;
                // A fixed progress of 100 marks the final result, unlike the scaled value used for
                // live packets.
                mCallback.OnBluetoothParserProgress(mProgress, 1000, (int)BluetoothHelper.ProgressType.Indeterminate);

                decimal sysValue = measurementTypeSystolic.ConvertValue(systolic);
                decimal diaValue = measurementTypeSystolic.ConvertValue(diastolic);

                string systolicString = string.Format("{0} {1}", sysValue.ToString("#,0.##"), measurementTypeSystolic.GetMeasurementUnit());
                string distolicString = string.Format("{0} {1}", diaValue.ToString("#,0.##"), measurementTypeDiastolic.GetMeasurementUnit());

                mCallback.OnBluetoothParserShowValues(systolicString, Android.Resource.Style.TextAppearanceLarge,
                    distolicString, Android.Resource.Style.TextAppearanceLarge);

                // Dictionary.Add throws on a duplicate key, so the three measurement types must
                // resolve to different objects. The pulse is a reading only when the packet flags
                // and holds it.
                Dictionary<MeasurementType, decimal> values = new Dictionary<MeasurementType, decimal>();
                // The stored values are the mmHg numbers before ConvertValue, so the dictionary
                // does not depend on the display unit.
                values.Add(measurementTypeSystolic, systolic);
                values.Add(measurementTypeDiastolic, diastolic);
                if (hasPulseRate && data.Length > 8)
                    values.Add(measurementTypeHeartRate, pulse);
                mCallback.OnBluetoothParserFinished(values, true);
            }
        }
    }

    public class GlucoseCholesterolParser : BluetoothParser
    {
        protected int mProgress;

        public GlucoseCholesterolParser(Context context, IBluetoothParserCallback callback) : base(context, callback)
        {
        }

        public override void Parse(BluetoothGattCharacteristic characteristic)
        {
            Logger.Info("Enter");

            var measurementTypeGlucose = SharedData.GetMeasurementTypeByID("79185c9e-2b6c-4367-9f5c-6d68789349e2");
            var measurementTypeCholesterol = SharedData.GetMeasurementTypeByID("e63f6e2c-9f22-4c57-8c50-7f7bd0f5dee7");

            var data = characteristic.GetValue();

            // Packets shorter than five bytes are ignored without any callback.
            if (data.Length >= 5) // first 5 bytes are values
            {
                // Only a zero byte means mg/dl, and any other value is taken as mmol/l.
                var isUnitMg = data[0] == 0; // 0 = mg/dl, 1 = mmol/l
                // Big-endian like the blood pressure fields; bytes 0x00 0x5A give 90.
                decimal glucose = Convert.ToDecimal(((data[1] << 8) | data[2]));
                decimal cholesterol = Convert.ToDecimal(((data[3] << 8) | data[4]));

                Logger.Info("isUnitMg: {0}", isUnitMg);
                Logger.Info("glucose: {0}", glucose);
                Logger.Info("cholesterol: {0}", cholesterol);

                // mg/dl readings are converted, so both stored values end up in mmol/l.
                if (isUnitMg)
                {
                    glucose = ConvertHelper.GlucoseMilligramsPerDecilitreToMillimolesPerLitre(glucose);
                    cholesterol = ConvertHelper.CholesterolMilligramsPerDecilitreToMillimolesPerLitre(cholesterol);
                }

                Dictionary<MeasurementType, decimal> values = new Dictionary<MeasurementType, decimal>();

                // A zero reading is left out of the dictionary, and the dictionary may end up
                // empty, which is still reported as finished.
                if (glucose > decimal.Zero)
                {
                    values.Add(measurementTypeGlucose, glucose);
                }

                if (cholesterol > decimal.Zero)
                {
                    values.Add(measurementTypeCholesterol, cholesterol);
                }

                // Progress is reported as determinate here, while the blood pressure parser uses
                // indeterminate.
                mCallback.OnBluetoothParserProgress(100, 1000, (int)BluetoothHelper.ProgressType.Determinate);

                decimal glucoseValue = measurementTypeGlucose.ConvertValue(glucose);
                decimal cholesterolValue = measurementTypeCholesterol.ConvertValue(cholesterol);

                string glucoseString = string.Empty;
                string cholesterolString = string.Empty;

                // A reading that is zero after conversion is shown as the translated name followed
                // by a dash.
                if (glucoseValue > decimal.Zero)
                {
                    glucoseString = string.Format("{0}: {1} {2}", measurementTypeGlucose.TranslatedName, glucoseValue.ToString("#,0.##"), measurementTypeGlucose.GetMeasurementUnit());
                }
                else
                {
                    glucoseString = string.Format("{0}: -", measurementTypeGlucose.TranslatedName);
                }

                if (cholesterolValue > decimal.Zero)
                {
                    cholesterolString = string.Format("{0}: {1} {2}", measurementTypeCholesterol.TranslatedName, cholesterolValue.ToString("#,0.##"), measurementTypeCholesterol.GetMeasurementUnit());
                }
                else
                {
                    cholesterolString = string.Format("{0}: -", measurementTypeCholesterol.TranslatedName);
                }

                mCallback.OnBluetoothParserShowValues(glucoseString,
                    Android.Resource.Style.TextAppearanceMedium,
                    cholesterolString,
                    Android.Resource.Style.TextAppearanceMedium);

                mCallback.OnBluetoothParserFinished(values, true);
            }
        }
    }

    /// <summary>
    /// Base for device parsers; subclasses send all their output through mCallback instead of
    /// returning it.
    /// </summary>
    public abstract class BluetoothParser
    {
        protected Context mContext;
        protected IBluetoothParserCallback mCallback;

        public abstract void Parse(BluetoothGattCharacteristic characteristic);

        public BluetoothParser(Context context, IBluetoothParserCallback callback)
        {
            this.mContext = context;
            this.mCallback = callback;
        }
    }
}
