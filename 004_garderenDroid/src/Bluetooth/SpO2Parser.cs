/*
 * Turns notifications from a pulse oximeter characteristic into displayed saturation and
 * heart-rate readings and, after enough valid samples, a finished measurement. Each Parse call
 * reads one packet. It shows both values through the callback and moves a progress counter that is
 * kept in a field between calls. A packet where both values hold their invalid markers sets the
 * progress back to zero and shows prompt texts instead.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using garderen.Droid.Interfaces;
using garderen.Helpers;
using garderen.Domain;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Bluetooth
{
    public class SpO2Parser : BluetoothParser
    {
        /// <summary>
        /// Rises by 10 for each packet that is not fully invalid, and goes back to 0 when both
        /// values are invalid. It persists across Parse calls for the lifetime of the parser.
        /// </summary>
        protected int mProgress;

        public SpO2Parser(Context context, IBluetoothParserCallback callback) : base(context, callback)
        {

        }

        public override void Parse(BluetoothGattCharacteristic characteristic)
        {
            Logger.Info("Enter");

            byte[] bytes = characteristic.GetValue();

            // Packets of 11 bytes or more are only logged. Packets of 4 to 10 bytes carry the
            // values read below, and shorter packets are ignored.
            if(bytes.Length >= 11)
            {
                Logger.Info("Plethysmogram Data received");
            }
            else if(bytes.Length >= 4)
            {
                // Byte 1 is the saturation and byte 2 the heart rate, each an unsigned value from
                // 0 to 255.
                decimal oxigenSaturation = Convert.ToDecimal(bytes[1]);
                decimal heartRate = Convert.ToDecimal(bytes[2]);

                // Both measurement types are looked up by fixed IDs. If either is missing, the
                // packet produces no output at all.
                MeasurementType oxigenSaturationType = SharedData.GetMeasurementTypeByID("7e42d196-48c4-489b-90ea-a317820bd2cf");
                MeasurementType heartRateType = SharedData.GetMeasurementTypeByID("d7bf4f57-31d0-4253-ac62-ba21464e8a03");

                if(oxigenSaturationType != null && heartRateType != null)
                {
                    string heartRateText = String.Empty;
                    string oxigenSaturationText = String.Empty;

                    // A saturation of 255 is treated as no reading and shown as the invalid-data
                    // text.
                    if (oxigenSaturation != 255.0M)
                    {
                        decimal convertedOxigenSaturation = oxigenSaturationType.ConvertValue(oxigenSaturation);
                        oxigenSaturationText = $"{convertedOxigenSaturation.ToString("#,0.##")} {oxigenSaturationType.GetMeasurementUnit()}";
                    }
                    else
                        oxigenSaturationText = mContext.GetString(Resource.String.bluetooth_invalid_data);

                    // A heart rate of 127 is treated as no reading in the same way.
                    if (heartRate != 127.0M)
                    {
                        decimal convertedHeartRate = heartRateType.ConvertValue(heartRate);
                        heartRateText = $"{convertedHeartRate.ToString("#,0.##")} {heartRateType.GetMeasurementUnit()}";
                    }
                    else
                        heartRateText = mContext.GetString(Resource.String.bluetooth_invalid_data);

                    mCallback.OnBluetoothParserShowValues(oxigenSaturationText, (int)BluetoothHelper.PositionType.Primary, heartRateText, (int)BluetoothHelper.PositionType.Primary);

                    // Only the case where both readings are invalid resets progress. A packet with
                    // just one invalid reading still advances the counter.
                    if (oxigenSaturation == 255.0M && heartRate == 127.0M)
                    {
                        mProgress = 0;
                        mCallback.OnBluetoothParserProgress(mProgress, 0, (int)BluetoothHelper.ProgressType.Indeterminate);
                        mCallback.OnBluetoothParserShowValues(mContext.GetString(Resource.String.bluetooth_spo2_text_1), (int)BluetoothHelper.PositionType.Tertiary, mContext.GetString(Resource.String.bluetooth_spo2_text_2), (int)BluetoothHelper.PositionType.Tertiary);
                    }
                    else
                    {
                        // Ten qualifying packets in a row take the progress from 0 to 100, which
                        // triggers the finished callback.
                        mProgress += 10;
                        mCallback.OnBluetoothParserProgress(mProgress, 1000, (int)BluetoothHelper.ProgressType.Indeterminate);

                        if (mProgress >= 100)
                        {
                            Dictionary<MeasurementType, decimal> values = new Dictionary<MeasurementType, decimal>();
                            // The finished values are the raw device numbers, not the converted
                            // ones that were displayed.
                            values.Add(oxigenSaturationType, oxigenSaturation);
                            values.Add(heartRateType, heartRate);

                            mCallback.OnBluetoothParserFinished(values, true);
                        }
                    }
                }
            }
        }
    }
}
