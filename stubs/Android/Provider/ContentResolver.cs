// Stand-in of Android.Content.ContentResolver, ContentUris and Android.Database.ICursor for the
// Android host stand-in. A content Uri content://authority/path stands for the file
// Host.DataDir/content/authority/path (Android.Devices.ContentFiles.PathOf); a file Uri for its path.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public abstract partial class Context
    {
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
    }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        ContentResolver() { }

        internal static string FileOf(Android.Net.Uri uri)
        {
            if (uri.Scheme == "file" || uri.Scheme == null)
                return uri.Path;
            if (uri.Scheme != "content")
                throw new Java.IO.FileNotFoundException("No content provider: " + uri);
            var parts = new[] { Host.DataDir, "content", uri.Authority ?? "" }.Concat(uri.PathSegments).ToArray();
            return Path.Combine(parts);
        }

        /// <summary>
        /// One row for the file the Uri stands for (with "_id=?" the row of that id under the Uri),
        /// none when it does not exist. Columns: _data (the file's path), _id, _display_name, _size.
        /// </summary>
        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            // Only the selection "_id=?" with one argument is honoured; other selections and the
            // sort order are ignored, where a provider would filter and sort.
            if (selection == "_id=?" && selectionArgs?.Length == 1)
                uri = ContentUris.WithAppendedId(uri, long.Parse(selectionArgs[0]));
            var path = FileOf(uri);
            var columns = projection ?? new[] { "_id", "_data", "_display_name", "_size" };
            var rows = new List<string[]>();
            if (File.Exists(path))
                rows.Add(columns.Select(c => c switch
                {
                    "_data" => path,
                    "_id" => Path.GetFileName(path),
                    "_display_name" => Path.GetFileName(path),
                    "_size" => new FileInfo(path).Length.ToString(),
                    _ => null,
                }).ToArray());
            return new Android.Database.RowCursor(columns, rows);
        }

        public ParcelFileDescriptor OpenFileDescriptor(Android.Net.Uri uri, string mode)
        {
            var path = FileOf(uri);
            if (mode.Contains('w'))
                using (Java.IO.FileInputStream.Open(path, FileMode.OpenOrCreate, FileAccess.Write)) { }
            else if (!File.Exists(path))
                throw new Java.IO.FileNotFoundException(uri.ToString());
            return new ParcelFileDescriptor(path);
        }
    }

    public class ContentUris : Java.Lang.Object
    {
        ContentUris() { }
        public static Android.Net.Uri WithAppendedId(Android.Net.Uri contentUri, long id) =>
            Android.Net.Uri.Parse(contentUri.ToString().TrimEnd('/') + "/" + id);
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        void Close();
        int GetColumnIndexOrThrow(string columnName);
        string GetString(int columnIndex);
        bool MoveToFirst();
    }

    /// <summary>A cursor over rows of strings.</summary>
    internal sealed class RowCursor : Java.Lang.Object, ICursor
    {
        readonly string[] columns;
        readonly List<string[]> rows;
        int position = -1;

        internal RowCursor(string[] columns, List<string[]> rows) { this.columns = columns; this.rows = rows; }

        public void Close() { }
        public bool MoveToFirst() { position = 0; return rows.Count > 0; }
        /// <summary>
        /// Android throws CursorIndexOutOfBoundsException here; this stub throws
        /// InvalidOperationException with that name in its message, and Close does nothing, so a
        /// closed cursor still reads.
        /// </summary>
        public string GetString(int columnIndex) =>
            position >= 0 && position < rows.Count ? rows[position][columnIndex] : throw new InvalidOperationException("CursorIndexOutOfBoundsException: Index " + position + " requested, with a size of " + rows.Count);
        public int GetColumnIndexOrThrow(string columnName)
        {
            int index = Array.IndexOf(columns, columnName);
            return index >= 0 ? index : throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
        }
    }
}
