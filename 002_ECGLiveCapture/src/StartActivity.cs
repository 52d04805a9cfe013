/*
 * Marks the app's launcher activity, which takes all its behavior from EcgHomeActivity unchanged.
 */
using Android.App;
using Android.Content.PM;
using garderen.Droid.Activities;

namespace ECGLiveCapture
{
    /// <summary>
    /// Declaring orientation and screen-size changes as handled keeps Android from recreating the
    /// activity on rotation.
    /// </summary>
    [Activity(Icon = "@drawable/Icon", MainLauncher = true,
    ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class StartActivity : EcgHomeActivity
    {

    }
}
