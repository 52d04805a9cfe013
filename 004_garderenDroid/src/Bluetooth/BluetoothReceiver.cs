/*
 * Converts Bluetooth discovery and ACL connection broadcasts into IBluetoothReceiver calls,
 * posting each call to the main looper so the callback runs on the UI thread.
 */
using Android.Bluetooth;
using Android.Content;
using garderen.Droid.Interfaces;

namespace garderen.Droid.Bluetooth
{
    public class BluetoothReceiver : BroadcastReceiver
    {
        private readonly IBluetoothReceiver mCallback;

        public BluetoothReceiver(IBluetoothReceiver callback)
        {
            mCallback = callback;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // With a null callback every broadcast is ignored.
            if (mCallback != null)
            {
                // The device extra is read before the action is checked; the discovery-finished
                // branch does not use it, so a missing device there does no harm.
                BluetoothDevice device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);

                if (BluetoothDevice.ActionFound.Equals(intent.Action))
                {
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {
                        mCallback.OnDeviceFound(device);
                    });
                }
                else if (BluetoothDevice.ActionAclConnected.Equals(intent.Action))
                {
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {
                        mCallback.OnDeviceConnected(device);
                    });
                }
                else if (BluetoothDevice.ActionAclDisconnected.Equals(intent.Action))
                {
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {
                        mCallback.OnDeviceDisconnected(device);
                    });
                }
                else if (BluetoothAdapter.ActionDiscoveryFinished.Equals(intent.Action))
                {
                    // Broadcasts with any other action fall through without a call, so the intent
                    // filter used at registration decides what can arrive here.
                    new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
                    {
                        mCallback.OnDiscoveryFinished();
                    });
                }
            }
        }
    }
}
