/*
 * Callbacks for Bluetooth discovery and connection: each device found, end of discovery, device
 * connected and disconnected.
 */
using Android.Bluetooth;

namespace garderen.Droid.Interfaces {
    public interface IBluetoothReceiver {
        void OnDeviceFound(BluetoothDevice device);
        void OnDiscoveryFinished();
        void OnDeviceConnected(BluetoothDevice device);
        void OnDeviceDisconnected(BluetoothDevice device);
    }
}
