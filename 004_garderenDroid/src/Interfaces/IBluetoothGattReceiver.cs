/*
 * Callbacks for a GATT connection: connect, disconnect, services discovered, and characteristic
 * value changes.
 */
using Android.Bluetooth;

namespace garderen.Droid.Interfaces {
    public interface IBluetoothGattReceiver {
        void OnGattConnected();
        void OnGattDisconnected();
        void OnServicesDiscovered();
        void OnCharacteristicChanged(BluetoothGattCharacteristic characteristic);
    }
}
