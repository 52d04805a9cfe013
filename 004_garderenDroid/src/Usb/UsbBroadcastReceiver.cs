/*
 * Broadcast receiver that turns USB intents into calls on the IUsbCallback passed to its
 * constructor. OnReceive reads the intent's action and its UsbDevice extra, compares the action
 * case-insensitively, and routes it. The custom permission action is handed to the main looper,
 * which then reports a grant or a denial. The system attach and detach actions call the callback
 * straight away on the thread that is receiving. A null device is skipped in every case except a
 * denial.
 */
using System;
using Android.App;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using garderen.Helpers;

namespace garderen.Droid.Usb
{
    /// <summary>
    ///     Handles USB detach/attached and permission events
    /// </summary>
    public class UsbBroadcastReceiver : BroadcastReceiver
    {
        /// <summary>
        /// The intent for a permission reply must carry this exact action; otherwise OnReceive
        /// ignores it.
        /// </summary>
        public const string ACTION_USB_PERMISSION = "garderen.Droid.USB_PERMISSION";
        public const string ACTION_USB_DETACHED = "garderen.Droid.USB_DETACHED";

        #region Members

        protected IUsbCallback mCallback = null;

        #endregion

        #region Constructor

        /// <summary>
        ///     Constructs a new instance of the UsbBroadcastReceiver class.
        /// </summary>
        /// <param name="callback"></param>
        public UsbBroadcastReceiver(IUsbCallback callback)
        {
            Logger.Info("Enter");
            this.mCallback = callback;
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        ///     Fires when a subscribed USB event occurs.
        /// </summary>
        /// <param name="context">Context of the receiver</param>
        /// <param name="intent">Intent of the receiver</param>
        public override void OnReceive(Context context, Intent intent)
        {
            Logger.Info("Enter");
            var action = intent.Action;
            var device =
                (UsbDevice) intent.GetParcelableExtra(UsbManager.ExtraDevice);

            if (ACTION_USB_PERMISSION.Equals(action, StringComparison.OrdinalIgnoreCase))
            {
                // The permission callbacks are queued on the main looper instead of running
                // inline, so they always run on the UI thread.
                new Handler(Looper.MainLooper).Post(() =>
                {
                    if (intent.GetBooleanExtra(UsbManager.ExtraPermissionGranted, false))
                    {
                        // A grant with no device in the intent is dropped without any
                        // notification.
                        if (device != null)
                            mCallback.OnPermissionGranted(device);
                    }
                    else
                    {
                        // This call happens even when device is null, so OnPermissionDenied has to
                        // accept null.
                        mCallback.OnPermissionDenied(device);
                    }
                });
            }
            else if (UsbManager.ActionUsbDeviceAttached.Equals(action, StringComparison.OrdinalIgnoreCase))
            {
                if (device != null)
                    mCallback.OnDeviceAttached(device);
            }
            else if (UsbManager.ActionUsbDeviceDetached.Equals(action, StringComparison.OrdinalIgnoreCase))
            {
                if (device != null)
                    mCallback.OnDeviceDetached(device);
            }
        }

        #endregion
    }
}
