/*
 * Receives GATT callbacks from Android's Bluetooth stack and passes connection changes, service
 * discovery and characteristic notifications on to one IBluetoothGattReceiver. Each forwarded call
 * is posted to the main looper, so the receiver runs on the UI thread and not on the thread that
 * delivered the callback. A descriptor read is answered by writing the enable-notification value
 * back to that descriptor, and the write's completion arrives in OnDescriptorWrite. The remaining
 * callbacks only log.
 */
using Android.Bluetooth;
using garderen.Droid.Interfaces;
using Android.OS;
using Android.Util;
using garderen.Helpers;
using System.Linq;

namespace garderen.Droid.Bluetooth
{
    public class BluetoothCallback : BluetoothGattCallback
    {
        /// <summary>
        /// Target of every forwarded event; it is set once in the constructor and never replaced.
        /// </summary>
        private IBluetoothGattReceiver mReceiver;

        public BluetoothCallback(IBluetoothGattReceiver receiver)
        {
            Logger.Info("Enter");
            this.mReceiver = receiver;
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            Logger.Info("Enter - State: {0}, new state: {1}", status, newState);

            // Only the Connected and Disconnected states reach the receiver; any other state is
            // logged and dropped.
            if (newState == ProfileState.Connected)
            {
                // Posting to the main looper moves the receiver call onto the UI thread, so the
                // receiver can update views directly.
                new Handler(Looper.MainLooper).Post(() =>
                {
                    mReceiver.OnGattConnected();
                });
            }
            else if (newState == ProfileState.Disconnected)
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    mReceiver.OnGattDisconnected();
                });
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            Logger.Info("Enter - Status: {0}", status);

            // A failed discovery is only logged, so the receiver never hears of it and should not
            // wait on it without a timeout.
            if (status == GattStatus.Success)
            {
                new Handler(Looper.MainLooper).Post(() =>
                {
                    mReceiver.OnServicesDiscovered();
                });
            }
        }

        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            Logger.Info("{0} (status = {1})", descriptor.Uuid, status);
            Logger.Info("EnableNotificationValue = {0}", BluetoothHelper.ByteArrayToHexString(BluetoothGattDescriptor.EnableNotificationValue.ToArray()));

            // This runs after any descriptor read, whatever its status, and overwrites the
            // descriptor value with the enable-notification value; the SetValue and
            // WriteDescriptor results are only logged.
            var result = descriptor.SetValue(BluetoothGattDescriptor.EnableNotificationValue.ToArray());
            Logger.Info("descriptor.SetValue result = {0}", result);

            result = gatt.WriteDescriptor(descriptor);
            Logger.Info("gatt.WriteDescriptor result = {0}", result);
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            Logger.Info("{0} (status = {1})", descriptor.Uuid, status);

            byte[] value = descriptor.GetValue();
            Logger.Info("Descriptor value: {0}", BluetoothHelper.ByteArrayToHexString(value));
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            // A null characteristic is dropped silently, and no call reaches the receiver.
            if (characteristic != null)
            {
                byte[] data = characteristic.GetValue();
                // The next notification overwrites the characteristic's value, maybe before this
                // post runs, so the receiver gets a characteristic of its own holding this value.
                var received = new BluetoothGattCharacteristic(characteristic.Uuid, characteristic.Properties, characteristic.Permissions);
                received.SetValue(data);
                new Handler(Looper.MainLooper).Post(() =>
                {
                    mReceiver.OnCharacteristicChanged(received);
                });
            }
        }

        /// <summary>
        /// This callback and the ones after it only log; nothing from reads, writes, MTU, RSSI or
        /// reliable writes is forwarded.
        /// </summary>
        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            Logger.Info("{0} (status = {1})", characteristic, status);

            if (characteristic != null)
            {
                byte[] value = characteristic.GetValue();
                Logger.Info("Value = {0}", value);
            }
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            Logger.Info("{0} (status = {1})", characteristic, status);
        }

        public override void OnMtuChanged(BluetoothGatt gatt, int mtu, GattStatus status)
        {
            Logger.Info("{0} (status = {1})", mtu, status);
        }

        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
        {
            Logger.Info("{0}", status);
        }

        public override void OnReliableWriteCompleted(BluetoothGatt gatt, GattStatus status)
        {
            Logger.Info("{0}", status);
        }
    }
}
