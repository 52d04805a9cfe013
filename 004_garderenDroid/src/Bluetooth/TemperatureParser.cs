/*
 * Decodes one temperature characteristic packet into a single reading, converted to Celsius, and
 * reports it through the parser callback in one call. The first byte holds flags, and a float
 * starting at byte 1 holds the value. An optional location byte is read only when its flag bit is
 * set. Every valid packet ends the measurement at once, so unlike the other parsers this one keeps
 * no progress state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.Bluetooth;
using Android.Content;
using garderen.Droid.Interfaces;
using garderen.Helpers;
using garderen.Domain;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Bluetooth
{
    public class TemperatureParser : BluetoothParser
    {
        public TemperatureParser(Context context, IBluetoothParserCallback callback) : base(context, callback)
        {

        }

        public override void Parse(BluetoothGattCharacteristic characteristic)
        {
            Logger.Info("Enter");

            byte[] bytes = characteristic.GetValue();
            bool isTempTypePresent = false;

            // An empty packet produces no callbacks.
            if (bytes.Length > 0)
            {
                // Get first bit
                BitArray bits = new BitArray(bytes);
                // BitArray numbers bits from the least significant bit of byte 0, so bit 0 is the
                // unit flag and bit 2 is the flag for the location byte.
                bool isFahrenheit = bits[0];
                isTempTypePresent = bits[2];

                // Parse second to fifth bytes as Float
                decimal temperature = Convert.ToDecimal(characteristic.GetFloatValue(GattFormat.Float, sizeof(byte)).FloatValue());
                // Values are stored in Celsius, so a Fahrenheit reading is converted before
                // anything else uses it.
                if (isFahrenheit)
                    temperature = ConvertHelper.FahrenheitToCelsius(temperature);

                Dictionary<MeasurementType, decimal> values = new Dictionary<MeasurementType, decimal>();

                MeasurementType temperatureType = SharedData.GetMeasurementTypeByID("6b5d01f7-38ff-4c33-b24b-655c39e5d3d2");

                BluetoothHelper.TemperatureTypes temperatureLocation = 0;
                // The location is read from byte 5 only when the flag is set and the packet is
                // long enough. It is only logged, and does not affect the stored values.
                if (isTempTypePresent && bytes.Length > 5)
                {                    
                    temperatureLocation = (BluetoothHelper.TemperatureTypes)Enum.Parse(typeof(BluetoothHelper.TemperatureTypes), bytes[5].ToString());
                    Logger.Info("Temperature type: {0}", temperatureLocation.ToString());
                }                    

                if (temperatureType != null)
                {
                    // The Celsius value is added before ConvertValue runs, so the stored value and
                    // the displayed value can be in different units.
                    values.Add(temperatureType, temperature);
                    temperature = temperatureType.ConvertValue(temperature);

                    // Progress is reported as complete, then the value and unit are shown, and
                    // then the finished callback is called with false.
                    mCallback.OnBluetoothParserProgress(100, 1000, (int)BluetoothHelper.ProgressType.Determinate);
                    mCallback.OnBluetoothParserShowValues(
                            temperature.ToString("#,0.##"), (int)BluetoothHelper.PositionType.Primary,
                            temperatureType.GetMeasurementUnit(), (int)BluetoothHelper.PositionType.Primary);
                    mCallback.OnBluetoothParserFinished(values, false);
                }
            }
        }
    }
}
