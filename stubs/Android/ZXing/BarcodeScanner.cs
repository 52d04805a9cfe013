// Stand-in of the ZXing Barcode Scanner app, the one other app the code starts (action
// com.google.zxing.client.android.SCAN, for a result): it answers a scan with the barcode a run holds
// up to the camera, as the SCAN_RESULT extra, or cancels when none is held up.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Devices
{
    public static class BarcodeScanner
    {
        const string ActionScan = "com.google.zxing.client.android.SCAN";

        /// <summary>The barcode in front of the camera; the next scan reads it.</summary>
        public static string InFront { get; set; }

        internal static void Reset() => InFront = null;

        /// <summary>The scanner's activity for a scan intent, null for any other intent.</summary>
        internal static Type Answers(Intent intent) => intent.Action == ActionScan ? typeof(ScanActivity) : null;

        sealed class ScanActivity : Activity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                if (InFront != null)
                    SetResult(Result.Ok, new Intent().PutExtra("SCAN_RESULT", InFront));
                Finish();
            }
        }
    }
}
