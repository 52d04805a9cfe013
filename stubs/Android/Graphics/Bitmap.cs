// Stand-in of Android.Graphics.Bitmap, BitmapFactory and Canvas for the Android host stand-in: a bitmap
// has a size and no pixels. Decoding reads the size from a PNG or JPEG header; encoding writes a
// valid blank (mid-grey) JPEG of that size. A canvas draws nothing, except that a PDF page's canvas
// keeps the text drawn on it (see PdfDocument).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public int Density { get; set; } = 160;
        public bool IsRecycled { get; private set; }

        public void Recycle() => IsRecycled = true;

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height)
                throw new Java.Lang.IllegalArgumentException("the area must be inside the source bitmap");
            var (w, h) = m == null ? (width, height) : m.MapBounds(width, height);
            return new Bitmap(w, h) { Density = source.Density };
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight) { Density = src.Density };

        /// <summary>Writes the bitmap as a valid blank JPEG of its size.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (IsRecycled)
                throw new Java.Lang.IllegalStateException("Can't compress a recycled bitmap");
            ImageFiles.WriteJpeg(stream, Width, Height);
            return true;
        }

        internal static Bitmap OfSize(int width, int height) => new Bitmap(width, height);

        public sealed class Config : Java.Lang.Enum
        {
            readonly string name;
            Config(string name) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { this.name = name; }
            public static Config Rgb565 { get; } = new Config("RGB_565");
            public override string ToString() => name;
        }

        public sealed class CompressFormat : Java.Lang.Enum
        {
            readonly string name;
            CompressFormat(string name) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer) { this.name = name; }
            public static CompressFormat Jpeg { get; } = new CompressFormat("JPEG");
            public override string ToString() => name;
        }
    }

    public class BitmapFactory : Java.Lang.Object
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        public static Bitmap DecodeFile(string pathName, Options opts) =>
            Decode(pathName != null && File.Exists(pathName) ? File.ReadAllBytes(pathName) : null, opts);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => Decode(data?.Skip(offset).Take(length).ToArray(), null);

        public static Bitmap DecodeFileDescriptor(Java.IO.FileDescriptor fd, Rect outPadding, Options opts) =>
            DecodeFile(fd?.Path, opts);

        /// <summary>Decodes Resources/drawable*/name.png|jpg (or mipmap*); null when there is no such image.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var name = ResourceTable.Name("drawable", id) ?? ResourceTable.Name("mipmap", id);
            var dir = new DirectoryInfo(Host.ResourcesDir);
            var file = name == null || !dir.Exists ? null : dir.GetDirectories().Where(d => d.Name.StartsWith("drawable") || d.Name.StartsWith("mipmap"))
                .SelectMany(d => d.GetFiles(name + ".*")).FirstOrDefault(f => f.Extension == ".png" || f.Extension == ".jpg");
            return file == null ? null : DecodeFile(file.FullName, null);
        }

        static Bitmap Decode(byte[] data, Options opts)
        {
            var size = data == null ? null : ImageFiles.ReadSize(data);
            if (size == null)
            {
                if (opts != null)
                    opts.OutWidth = opts.OutHeight = -1;
                return null;
            }
            var (width, height, isJpeg) = size.Value;
            if (opts != null && opts.InJustDecodeBounds)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
                return null;
            }
            // The sample size is rounded down to a power of two; JPEG rounds the sides up, PNG down.
            int sample = 1;
            while (opts != null && sample * 2 <= opts.InSampleSize)
                sample *= 2;
            width = Math.Max(1, isJpeg ? (width + sample - 1) / sample : width / sample);
            height = Math.Max(1, isJpeg ? (height + sample - 1) / sample : height / sample);
            if (opts != null)
            {
                opts.OutWidth = width;
                opts.OutHeight = height;
            }
            return Bitmap.OfSize(width, height);
        }
    }

    public class Canvas : Java.Lang.Object
    {
        Bitmap bitmap;

        public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }

        internal Canvas(bool keepText) { if (keepText) Texts = new List<(string, float, float, float)>(); }

        /// <summary>Text drawn on a PDF page's canvas, in drawing order (position in canvas units).</summary>
        internal List<(string Text, float X, float Y, float Size)> Texts { get; }

        public void SetBitmap(Bitmap bitmap) => this.bitmap = bitmap;

        public void DrawColor(Color color) { }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
        public void DrawLines(float[] pts, Paint paint) { }
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
        public void DrawRoundRect(float left, float top, float right, float bottom, float rx, float ry, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }

        public void DrawText(string text, float x, float y, Paint paint) => Texts?.Add((text, x, y, paint.TextSize));
    }

    /// <summary>Image headers: the size of a PNG or JPEG, and a blank JPEG of a size.</summary>
    static class ImageFiles
    {
        internal static (int Width, int Height, bool IsJpeg)? ReadSize(byte[] d)
        {
            if (d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
                return (BigEndian(d, 16, 4), BigEndian(d, 20, 4), false);
            if (d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8)
                return null;
            int i = 2;
            while (i + 3 < d.Length)
            {
                if (d[i] != 0xFF) return null;
                int marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7)) { i += 2; continue; }
                int length = BigEndian(d, i + 2, 2);
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame && i + 8 < d.Length)
                    return (BigEndian(d, i + 7, 2), BigEndian(d, i + 5, 2), true);
                i += 2 + length;
            }
            return null;
        }

        static int BigEndian(byte[] d, int offset, int count)
        {
            int value = 0;
            for (int k = 0; k < count; k++)
                value = value << 8 | d[offset + k];
            return value;
        }

        /// <summary>
        /// A baseline greyscale JPEG whose every 8x8 block is flat mid-grey: one quantisation table,
        /// one-code Huffman tables (DC difference 0, end of block), and 4 zero bits per block.
        /// </summary>
        internal static void WriteJpeg(Stream stream, int width, int height)
        {
            var o = new List<byte> { 0xFF, 0xD8 };
            o.AddRange(new byte[] { 0xFF, 0xDB, 0, 67, 0 });
            o.AddRange(Enumerable.Repeat((byte)1, 64));
            o.AddRange(new byte[] { 0xFF, 0xC0, 0, 11, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0 });
            foreach (byte tableClass in new byte[] { 0x00, 0x10 })
            {
                o.AddRange(new byte[] { 0xFF, 0xC4, 0, 20, tableClass, 0, 1 });
                o.AddRange(new byte[14]);
                o.Add(0);
            }
            o.AddRange(new byte[] { 0xFF, 0xDA, 0, 8, 1, 1, 0x00, 0, 63, 0 });
            long blocks = (long)((width + 7) / 8) * ((height + 7) / 8);
            o.AddRange(new byte[blocks / 2]);
            if (blocks % 2 == 1)
                o.Add(0x0F); // the last block's 4 bits, padded with ones
            o.AddRange(new byte[] { 0xFF, 0xD9 });
            stream.Write(o.ToArray(), 0, o.Count);
        }
    }
}
