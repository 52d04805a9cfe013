/*
 * Android application class that sets up crash reporting and shared services when the process
 * starts. OnCreate starts the Crashlytics kit, subscribes to unhandled managed exceptions, and
 * puts the Android implementation of each shared helper into its static Service slot. When an
 * unhandled exception is raised, the handler records the exception's type, message and stack trace
 * as Crashlytics keys. Dispose removes the subscription.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Bindings.CrashlyticsKit;
using Bindings.FabricSdk;
using garderen.Droid.Dependency;
using garderen.Helpers;
using garderen.Interfaces;

namespace garderen.Droid
{
    [Application]
    public class Application : global::Android.App.Application
    {
        /// <summary>
        /// Constructor taking a JNI handle, which the Xamarin runtime uses to build the managed
        /// wrapper around the Java application object.
        /// </summary>
        public Application(IntPtr handle, global::Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Fabric is started before the handler is attached, so the Crashlytics.SetString calls
            // in the handler run against a kit that is already set up.
            Fabric.With(this, new Kit[] {new Crashlytics()});
            AndroidEnvironment.UnhandledExceptionRaiser += UnhandledExceptionHandler;

            // setup dependency services
            PreferenceHelper.Service = new PreferenceService();
            // The Application's OnCreate runs before any activity starts, so these implementations
            // are already in place when the first screen uses the helpers.
            Logger.Service = new LoggerService();
            NetworkHelper.Service = new NetworkService();
            Translator.Service = new TranslateService();
            FileHelper.Service = new FileService();
            BatteryHelper.Service = new BatteryService();
            Crc32Helper.Service = new Crc32Service();
        }

        protected override void Dispose(bool disposing)
        {
            AndroidEnvironment.UnhandledExceptionRaiser -= UnhandledExceptionHandler;
            base.Dispose(disposing);
        }

        private void UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            // If no exception is supplied, no keys are written.
            if (e.Exception != null)
            {
                Crashlytics.SetString("exception type", e.Exception.GetType().ToString());
                Crashlytics.SetString("exception message", e.Exception.Message);
                Crashlytics.SetString("stack trace", e.Exception.StackTrace);
            }
        }
    }
}
