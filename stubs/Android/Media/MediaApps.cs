// Stand-in of the phone's camera, gallery and viewer apps, the other apps the code starts by action
// alone: the camera (MediaStore.ActionImageCapture, for a result) saves the photo a run holds in front
// of it to the EXTRA_OUTPUT file; the gallery (Intent.ActionGetContent, for a result) answers with the
// picture a run picks; a viewer (Intent.ActionView of a web page or a file: the browser, a file viewer)
// opens on top with the intent it was handed, until Back. The camera and the gallery cancel when a run gave them nothing.
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;

namespace Android.Devices
{
    public static class MediaApps
    {
        /// <summary>The JPEG bytes the camera takes next; null: the user backs out.</summary>
        public static byte[] InFrontOfCamera { get; set; }

        /// <summary>The picture (a content or file Uri) the user picks next in the gallery; null: the user backs out.</summary>
        public static Android.Net.Uri GalleryPick { get; set; }

        internal static void Reset() { InFrontOfCamera = null; GalleryPick = null; }

        /// <summary>The app's activity for the intent, null for an intent none of them answers.</summary>
        internal static Type Answers(Intent intent) =>
            intent.Action == MediaStore.ActionImageCapture ? typeof(CameraActivity)
            : intent.Action == Intent.ActionGetContent ? typeof(GalleryActivity)
            : intent.Action == Intent.ActionView && intent.Data?.Scheme is null or "file" or "http" or "https" ? typeof(ViewerActivity) : null;

        sealed class CameraActivity : Activity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                if (InFrontOfCamera != null && Intent.GetParcelableExtra(MediaStore.ExtraOutput) is Android.Net.Uri output)
                {
                    System.IO.File.WriteAllBytes(ContentResolver.FileOf(output), InFrontOfCamera);
                    SetResult(Result.Ok);
                }
                Finish();
            }
        }

        sealed class GalleryActivity : Activity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                if (GalleryPick != null)
                    SetResult(Result.Ok, new Intent().SetData(GalleryPick));
                Finish();
            }
        }

        sealed class ViewerActivity : Activity { }
    }
}
