// Part of the Android host stand-in, for runs: where the file behind a content or file Uri lives,
// so a run can place a picked photo or document where ContentResolver finds it.
namespace Android.Devices
{
    public static class ContentFiles
    {
        /// <summary>content://authority/path is Host.DataDir/content/authority/path; file:///x is /x.</summary>
        public static string PathOf(Android.Net.Uri uri) => Android.Content.ContentResolver.FileOf(uri);
    }
}
