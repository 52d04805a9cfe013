// Stand-in of Android.Content.Context's resource and package members for the Android host stand-in:
// the app's assets and its package manager.
namespace Android.Content
{
    public abstract partial class Context
    {
        static readonly Android.Content.Res.AssetManager assets = new Android.Content.Res.AssetManager();
        static readonly Android.Content.PM.PackageManager packageManager = new Android.Content.PM.PackageManager();

        public virtual Android.Content.Res.AssetManager Assets => assets;
        public virtual Android.Content.PM.PackageManager PackageManager => packageManager;
    }
}
