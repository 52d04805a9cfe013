// Stand-in of Android.Support.V4.Content for the Android host stand-in: permissions as the host
// grants them, colours come from the app's resources, a FileProvider Uri names the file under its
// root path.
using System.Linq;
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Android.App.Host.GrantedPermissions == null || Android.App.Host.GrantedPermissions.Contains(permission) ? Permission.Granted : Permission.Denied;

        public static int GetColor(Context context, int id) => context.Resources.GetColor(id).ToArgb();
    }

    public class FileProvider : Java.Lang.Object
    {
        /// <summary>content://authority/root/path/of/file, as a FileProvider with a root-path entry names it.</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.Parse("content://" + authority + "/root" + string.Concat(file.AbsolutePath.Split('/').Where(s => s.Length > 0).Select(s => "/" + System.Uri.EscapeDataString(s))));
    }
}
