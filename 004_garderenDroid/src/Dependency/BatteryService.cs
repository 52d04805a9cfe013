/*
 * Reads the device battery state from the current battery-changed broadcast each time a method is
 * called, with no cached state. The charge percentage is computed from level and scale, and the
 * charging flag comes from the plug type.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using garderen.Interfaces;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Dependency
{
    public class BatteryService : IBatteryService
    {
        public int GetBatteryPercentage()
        {
            Logger.Info("Enter");

            Intent batteryStatus = GetIntentBatteryStatus();
            // Both extras default to -1 when they are absent from the broadcast.
            int level = batteryStatus.GetIntExtra(BatteryManager.ExtraLevel, -1);
            int scale = batteryStatus.GetIntExtra(BatteryManager.ExtraScale, -1);

            // The level is divided by the scale and scaled to percent, then truncated; for
            // example, level 3 on scale 4 gives 75.
            float batteryRatio = (float)level / (float)scale;
            return (int)(batteryRatio * 100);
        }

        public bool BatteryInCharging()
        {
            Logger.Info("Enter");

            Intent batteryStatus = GetIntentBatteryStatus();

            // How are we charging?
            int chargePlug = batteryStatus.GetIntExtra(BatteryManager.ExtraPlugged, -1);
            // An absent plug extra gives -1, which matches no plug type, so the result is false.
            return chargePlug == (int)BatteryPlugged.Ac || chargePlug == (int)BatteryPlugged.Usb || chargePlug == (int)BatteryPlugged.Wireless;
        }

        /// <summary>
        /// Registering a null receiver for this sticky action returns the last battery broadcast
        /// without subscribing to later ones.
        /// </summary>
        private Intent GetIntentBatteryStatus() { 
            return Application.Context.RegisterReceiver(null, new IntentFilter(Intent.ActionBatteryChanged));
        }
    }
}
