/*
 * Callbacks for a Bluetooth LE scan: each device with its signal strength and raw scan record, or
 * a failure code.
 */
using Android.Bluetooth;
using Android.Bluetooth.LE;

namespace garderen.Droid.Interfaces {
    public interface IBluetoothScanCallback {
        void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        void ScanFailed(ScanFailure errorCode);
    }
}
