// Stand-in of Android.Media for the Android host stand-in: the audio manager keeps each stream's
// volume, ExifInterface reads the orientation tag of a JPEG file, and the media scanner has
// nothing to index.
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;

namespace Android.Media
{
    public enum Stream { Music = 3 }

    [Flags]
    public enum VolumeNotificationFlags { }

    public class AudioManager : Java.Lang.Object
    {
        AudioManager() { }

        static readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();

        /// <summary>A stream the app has not set plays at 7 (of 15).</summary>
        public int GetStreamVolume(Stream streamType) { lock (volumes) return volumes.TryGetValue(streamType, out var v) ? v : 7; }
        public void SetStreamVolume(Stream streamType, int index, VolumeNotificationFlags flags) { lock (volumes) volumes[streamType] = Math.Clamp(index, 0, 15); }
    }

    public class ExifInterface : Java.Lang.Object
    {
        readonly Dictionary<int, int> tags = new Dictionary<int, int>();

        public ExifInterface(string filename)
        {
            if (filename == null) throw new ArgumentNullException(nameof(filename));
            try
            {
                using (var file = File.OpenRead(filename))
                    ReadJpeg(file);
            }
            catch (IOException e) { throw new Java.IO.IOException(e.Message); }
        }

        public static string TagOrientation => "Orientation";

        static readonly Dictionary<string, int> tagIds = new Dictionary<string, int> { ["Orientation"] = 0x0112 };

        public int GetAttributeInt(string tag, int defaultValue) =>
            tagIds.TryGetValue(tag, out var id) && tags.TryGetValue(id, out var value) ? value : defaultValue;

        // Reads the short/long values of IFD0 in the APP1 "Exif" segment; a file without one has no tags.
        void ReadJpeg(System.IO.Stream file)
        {
            // Only the first megabyte and only the short and long entries of IFD0 are read in this
            // stub; Android's ExifInterface also parses other image formats, sub-IFDs and rational
            // or string tags.
            var data = new byte[Math.Min(file.Length, 1 << 20)];
            file.ReadExactly(data);
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8) return;
            int at = 2;
            while (at + 4 <= data.Length && data[at] == 0xFF)
            {
                int marker = data[at + 1], length = (data[at + 2] << 8) | data[at + 3];
                if (marker == 0xE1 && at + 10 <= data.Length && System.Text.Encoding.ASCII.GetString(data, at + 4, 4) == "Exif")
                {
                    ReadTiff(data, at + 10, Math.Min(data.Length, at + 2 + length));
                    return;
                }
                if (marker == 0xDA) return;
                at += 2 + length;
            }
        }

        void ReadTiff(byte[] d, int start, int end)
        {
            if (start + 8 > end) return;
            bool le = d[start] == 'I';
            int U16(int o) => le ? d[o] | (d[o + 1] << 8) : (d[o] << 8) | d[o + 1];
            int U32(int o) => le ? U16(o) | (U16(o + 2) << 16) : (U16(o) << 16) | U16(o + 2);
            int ifd = start + U32(start + 4);
            if (ifd + 2 > end) return;
            int count = U16(ifd);
            for (int i = 0; i < count && ifd + 2 + 12 * (i + 1) <= end; i++)
            {
                int entry = ifd + 2 + 12 * i, type = U16(entry + 2);
                if (type == 3) tags[U16(entry)] = U16(entry + 8);
                else if (type == 4) tags[U16(entry)] = U32(entry + 8);
            }
        }
    }

    public class MediaScannerConnection : Java.Lang.Object
    {
        MediaScannerConnection() { }

        public interface IOnScanCompletedListener
        {
            void OnScanCompleted(string path, Android.Net.Uri uri);
        }

        /// <summary>Nothing indexes media here: each path is reported scanned.</summary>
        public static void ScanFile(Context context, string[] paths, string[] mimeTypes, IOnScanCompletedListener callback)
        {
            // The callback runs at once on the caller's thread with a file Uri here, unlike
            // Android, which calls it later on another thread with a media content Uri.
            if (callback == null) return;
            foreach (var path in paths)
                callback.OnScanCompleted(path, File.Exists(path) ? Android.Net.Uri.FromFile(new Java.IO.File(path)) : null);
        }
    }
}
