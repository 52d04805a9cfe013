/*
 * Adapts Android's BLE ScanCallback to IBluetoothScanCallback, posting single scan results and
 * failures to the main looper.
 */
using Android.Bluetooth.LE;
using Android.Content;
using Android.OS;
using garderen.Droid.Interfaces;
using System.Collections.Generic;
using Android.Util;

namespace garderen.Droid.Bluetooth
{
    public class BluetoothScanCallback : ScanCallback
    {
        private IBluetoothScanCallback mCallback;

        /// <summary>
        /// Lets the owner mute results without stopping the scan; the flag is checked when a result
        /// arrives, not when the posted call runs.
        /// </summary>
        public bool Enabled { get; set; }

        public BluetoothScanCallback(IBluetoothScanCallback callback)
        {
            mCallback = callback;
            Enabled = true;
        }

        public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
            base.OnScanResult(callbackType, result);
            if (Enabled)
            {
                new Android.OS.Handler(Looper.MainLooper).Post(() =>
                {
                    // The scan record argument is always passed as null, so receivers get only the
                    // device and RSSI.
                    mCallback.OnLeScan(result.Device, result.Rssi, null);
                });
            }
        }

        public override void OnScanFailed(ScanFailure errorCode)
        {
            base.OnScanFailed(errorCode);
            // Failures are forwarded even when Enabled is false.
            new Android.OS.Handler(Looper.MainLooper).Post(() =>
            {
                mCallback.ScanFailed(errorCode);
            });
        }

        /// <summary>
        /// Batched results are not forwarded to mCallback.
        /// </summary>
        public override void OnBatchScanResults(IList<ScanResult> results)
        {
            base.OnBatchScanResults(results);
        }
    }
}
