/*
 * Callbacks from a Bluetooth data parser to its screen: two styled values to show, progress
 * updates, and the final measurement values by type.
 */
using System.Collections.Generic;
using garderen.Domain;

namespace garderen.Droid.Interfaces {
    public interface IBluetoothParserCallback {
        void OnBluetoothParserShowValues(string value1, int styleResId1, string value2, int styleResId2);
        void OnBluetoothParserProgress(int progress, int duration = 1000, int startFrom = -1);
        void OnBluetoothParserFinished(Dictionary<MeasurementType, decimal> values, bool disableNotifications = false);
    }
}
