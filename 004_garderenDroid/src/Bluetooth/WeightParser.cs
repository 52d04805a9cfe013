/*
 * Decodes packets from a scale into body weight and, for longer packets, body composition values.
 * Two layouts are handled, told apart by length: a 4-byte packet carrying only a weight, and a
 * packet of 16 bytes or more with the full set of values. Both layouts show the weight through the
 * callback and add to the same progress counter kept between calls. Once that counter reaches 100
 * the finished callback gets the values of the current packet.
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
    public class WeightParser : BluetoothParser
    {
        /// <summary>
        /// Shared by both packet layouts and never reset here, so a mix of short and long packets
        /// counts toward the same total.
        /// </summary>
        protected int mProgress;

        public WeightParser(Context context, IBluetoothParserCallback callback) : base(context, callback)
        {

        }

        public override void Parse(BluetoothGattCharacteristic characteristic)
        {
            Logger.Info("Enter");

            byte[] bytes = characteristic.GetValue();

            // All five types are looked up by fixed IDs on every call. The short layout needs only
            // the body weight type, and the long layout needs all five.
            MeasurementType bodyWeightType = SharedData.GetMeasurementTypeByID("59f103ff-cc6c-4d6c-b210-f00f5eda129c");
            MeasurementType waterPercentageType = SharedData.GetMeasurementTypeByID("8c0a50da-a074-49f8-bdc4-bcbc88b2f87a");
            MeasurementType visceralFatPercentageType = SharedData.GetMeasurementTypeByID("e1c2579e-f305-484c-9d6e-6f71984de41d");
            MeasurementType fatPercentageType = SharedData.GetMeasurementTypeByID("fb8c424d-ce03-4201-a76e-fa75a8281550");
            MeasurementType boneWeightType = SharedData.GetMeasurementTypeByID("fc8704f3-6b31-4239-855c-69bae7571e35");

            // Packets of 5 to 15 bytes, and any length below 4 other than 4, are ignored.
            if (bytes.Length == 4)
            {
                int userReserved = (bytes[1] & 0x7);
                int timestamp = (bytes[1] >> 3) & 0x7;
                int impedance = bytes[2];

                // Byte 3 is the weight in tenths; for example, 200 gives 20.0.
                decimal bodyWeight = Math.Round(bytes[3] * 0.1M, 2);

                if(bodyWeightType != null)
                {
                    // Each packet adds 10, so the tenth packet reaches 100 and finishes the
                    // measurement.
                    mProgress += 10;
                    mCallback.OnBluetoothParserProgress(mProgress, 500, (int)BluetoothHelper.ProgressType.Indeterminate);

                    string weightText = bodyWeightType.ConvertValue(bodyWeight).ToString("#,0.##");
                    string weightUnit = bodyWeightType.GetMeasurementUnit();

                    mCallback.OnBluetoothParserShowValues(
                        weightText, (int)BluetoothHelper.PositionType.Primary,
                        weightUnit, (int)BluetoothHelper.PositionType.Primary);

                    if(mProgress >= 100)
                    {
                        Dictionary<MeasurementType, decimal> values = new Dictionary<MeasurementType, decimal>();
                        values.Add(bodyWeightType, bodyWeight);

                        // The short layout finishes with the weight value only.
                        mCallback.OnBluetoothParserFinished(values, true);
                    }
                }
            }
            else if (bytes.Length >= 16)
            {
                decimal bodyWeight;
                decimal fatPercentage;
                decimal boneWeight;
                decimal musclePercentage;
                decimal visceralFatPercentage;
                decimal waterPercentage;
                decimal kcal;

                // A first byte of 0xCA marks an intermediate value, which is only logged.
                bool isIntermediateMeasurementValue = bytes[0] == 0xCA;
                int userReserved = bytes[1];
                // The high bit of byte 2 is the sex flag and the low 7 bits are the age; for
                // example, 0x9E gives male and age 30.
                bool isMale = ((bytes[2] & 0x80) == 0x80);
                int age = (bytes[2] & 0x7F);
                int bodyHeightCm = bytes[3];
                
                // Multi-byte values are big-endian. For example, bytes 4 and 5 of 0x1B and 0x58
                // make 7000, which is 70.00.
                bodyWeight = (((bytes[4] << 8) | bytes[5]) / 100.0M);

                // A value of 0xFF in the fat high byte marks an error, and fat is then recorded as
                // 0.
                bool isFatPercentageError = bytes[6] == 0xFF;
                fatPercentage = 0;
                if (!isFatPercentageError)
                    fatPercentage = (((bytes[6] << 8) | bytes[7]) / 100.0M);

                boneWeight = (bytes[8] / 10.0M);
                musclePercentage = (((bytes[9] << 8) | bytes[10]) / 100.0M);
                // Visceral fat is taken as the raw byte, with no scaling.
                visceralFatPercentage = bytes[11];
                waterPercentage = (((bytes[12] << 8) | bytes[13]) / 100.0M);
                kcal = ((bytes[14] << 8) | bytes[15]);

                Logger.Info("isIntermediateMeasurementValue: {0}", isIntermediateMeasurementValue);
                Logger.Info("userReserved: {0}", userReserved);
                Logger.Info("isMale: {0}", isMale);
                Logger.Info("age: {0}", age);
                Logger.Info("bodyHeightCm: {0}", bodyHeightCm);
                Logger.Info("bodyWeightKg: {0}", bodyWeight.ToString("#,0.##"));
                Logger.Info("isFatPercentageError: {0}", isFatPercentageError);
                Logger.Info("fatPercentage: {0}", fatPercentage.ToString("#,0.##"));
                Logger.Info("boneWeightKg: {0}", boneWeight.ToString("#,0.##"));
                Logger.Info("musclePercentage: {0}", musclePercentage.ToString("#,0.##"));
                Logger.Info("visceraFatPercentage: {0}", visceralFatPercentage.ToString("#,0.##"));
                Logger.Info("waterPercentage: {0}", waterPercentage.ToString("#,0.##"));
                Logger.Info("kcal: {0}", kcal.ToString("#,0.##"));

                // If any one of the five types is missing, the packet is logged but gives no
                // progress and no output.
                if (bodyWeightType != null
                    && waterPercentageType != null
                    && visceralFatPercentageType != null
                    && fatPercentageType != null
                    && boneWeightType != null)
                {
                    mProgress += 10;
                    mCallback.OnBluetoothParserProgress(mProgress, 500, (int)BluetoothHelper.ProgressType.Indeterminate);

                    decimal convertedBodyWeight = bodyWeightType.ConvertValue(bodyWeight);

                    string weightText = convertedBodyWeight.ToString("#,0.##");
                    string weightUnit = bodyWeightType.GetMeasurementUnit();

                    mCallback.OnBluetoothParserShowValues(
                            weightText, (int)BluetoothHelper.PositionType.Primary,
                            weightUnit, (int)BluetoothHelper.PositionType.Primary);

                    // Muscle percentage and kcal are decoded and logged but are not part of the
                    // finished values.
                    if (mProgress >= 100)
                    {
                        Dictionary<MeasurementType, decimal> values = new Dictionary<MeasurementType, decimal>();
                        values.Add(bodyWeightType, bodyWeight);
                        values.Add(waterPercentageType, waterPercentage);
                        values.Add(visceralFatPercentageType, visceralFatPercentage);
                        values.Add(fatPercentageType, fatPercentage);
                        values.Add(boneWeightType, boneWeight);

                        mCallback.OnBluetoothParserFinished(values, true);
                    }
                }
            }
        }
    }
}
