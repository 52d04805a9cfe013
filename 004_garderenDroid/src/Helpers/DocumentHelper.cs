/*
 * Turns a content or file Uri into a file system path where it can. Document Uris on API 19 and
 * later are split by provider: external-storage ids are joined to the external storage directory,
 * download ids become a path or a downloads content Uri, and media ids become a query on the
 * images, video or audio store. Other content Uris are queried directly, and file Uris give their
 * own path. Every query goes through GetDataColumn, which reads the _data column. Any case not
 * matched returns null.
 */
using Android.Content;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Text;
using System;
using Environment = Android.OS.Environment;

namespace garderen.Droid.Helpers
{
    public class DocumentHelper
    {
        public static string GetPath(Context context, Android.Net.Uri uri)
        {
            // API level 19 is the first with DocumentsContract. On older levels every Uri takes
            // the scheme branch below.
            bool isKitKat = (int) Build.VERSION.SdkInt >= 19;

            if (isKitKat && DocumentsContract.IsDocumentUri(context, uri))
            { // ExternalStorageProvider
                if (IsExternalStorageDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    // An id such as "primary:Download/a.pdf" splits into the volume "primary" and
                    // the relative path "Download/a.pdf". Any other volume falls through to the
                    // final null.
                    string[] split = docId.Split(':');
                    string type = split[0];

                    if ("primary".Equals(type.ToLower()))
                    {
                        return Environment.ExternalStorageDirectory + "/" + split[1];
                    }
                }
                // DownloadsProvider
                else if (IsDownloadsDocument(uri))
                {
                    string id = DocumentsContract.GetDocumentId(uri);
                    // A "raw:" id is the file's path itself; any other id that is not a number is
                    // not recognised.
                    if (id.StartsWith("raw:"))
                    {
                        return id.Substring(4);
                    }
                    if (!long.TryParse(id, out long downloadId))
                    {
                        return null;
                    }
                    Android.Net.Uri contentUri = ContentUris.WithAppendedId(Android.Net.Uri.Parse("content://downloads/public_downloads"), downloadId);
                    return GetDataColumn(context, contentUri, null, null);
                }
                // MediaProvider
                else if (IsMediaDocument(uri))
                {
                    string docId = DocumentsContract.GetDocumentId(uri);
                    string[] split = docId.Split(':');
                    string type = split[0];

                    // A type other than image, video or audio is not recognised and gives null.
                    Android.Net.Uri contentUri = null;
                    if ("image".Equals(type.ToLower()))
                    {
                        contentUri = MediaStore.Images.Media.ExternalContentUri;
                    }
                    else if ("video".Equals(type.ToLower()))
                    {
                        contentUri = MediaStore.Video.Media.ExternalContentUri;
                    }
                    else if ("audio".Equals(type.ToLower()))
                    {
                        contentUri = MediaStore.Audio.Media.ExternalContentUri;
                    }
                    else
                    {
                        return null;
                    }

                    // An id such as "image:42" queries the images store for the row with _id 42.
                    string selection = "_id=?";
                    string[] selectionArgs = new string[]
                    {
                        split[1]
                    };

                    return GetDataColumn(context, contentUri, selection, selectionArgs);
                }
            }
            else
            {
                // MediaStore (and general)
                if (uri.Scheme != null && "content".Equals(uri.Scheme.ToLower()))
                {
                    // This covers non-document content Uris and every Uri below API 19, returning
                    // the _data column of the first matching row.
                    return GetDataColumn(context, uri, null, null);
                }
                else if (uri.Scheme != null && "file".Equals(uri.Scheme.ToLower()))
                {
                    // A file Uri already carries the path, so no query is needed.
                    return uri.Path;
                }
            }
            return null;
        }

        /// <summary>
        /// Queries only the _data column with the given filter and returns it from the first row.
        /// It returns null when the query gives no cursor or no rows. GetColumnIndexOrThrow throws
        /// if the provider lacks that column.
        /// </summary>
        public static string GetDataColumn(Context context, Android.Net.Uri uri, string selection, string[] selectionArgs)
        {
            ICursor cursor = null;
            string column = "_data";
            string[] projection ={
                column
            };

            try
            {
                cursor = context.ContentResolver.Query(uri, projection, selection, selectionArgs, null);
                if (cursor != null && cursor.MoveToFirst())
                {
                    int index = cursor.GetColumnIndexOrThrow(column);
                    return cursor.GetString(index);
                }
            }
            finally
            {
                // The finally closes the cursor on every path, including the early return from
                // inside the try.
                if (cursor != null)
                    cursor.Close();
            }
            return null;
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is ExternalStorageProvider.
         */
        public static bool IsExternalStorageDocument(Android.Net.Uri uri)
        {
            return "com.android.externalstorage.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is DownloadsProvider.
         */
        public static bool IsDownloadsDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.downloads.documents".Equals(uri.Authority);
        }

        /**
         * @param uri The Uri to check.
         * @return Whether the Uri authority is MediaProvider.
         */
        public static bool IsMediaDocument(Android.Net.Uri uri)
        {
            return "com.android.providers.media.documents".Equals(uri.Authority);
        }
    }
}
