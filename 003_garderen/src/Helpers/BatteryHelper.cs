using System;
using garderen.Interfaces;

namespace garderen.Helpers
{
    /// <summary>
    /// Forwards to a platform battery service; Service must be set before any call, or a
    /// NullReferenceException follows.
    /// </summary>
    public class BatteryHelper
    {

        private static BatteryHelper _instance;

        private BatteryHelper()
        {
        }

        public static IBatteryService Service { get; set; }

        public static BatteryHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BatteryHelper();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the battery percentage
        /// </summary>
        /// <returns>Battery percentage from 0 to 100</returns>
        public static int GetBatteryPercentage()
        {
            Logger.Info("Enter");

            return BatteryHelper.Service.GetBatteryPercentage();
        }

        /// <summary>
        /// Checks if the battery is at 15% or less
        /// </summary>
        /// <returns><c>true</c>, if percentage is 15% or less, <c>false</c> otherwise.</returns>
        public static Boolean BatteryUnderThreshold()
        {
            Logger.Info("Enter");

            var percentage = GetBatteryPercentage();

            // 15 percent or less counts as low, so exactly 15 is already under the threshold.
            return percentage <= 15;
        }

        /// <summary>
        /// Check if the device battery is plugged in to charge
        /// </summary>
        /// <returns><c>true</c>, if is charging, <c>false</c> otherwise.</returns>
        public static Boolean BatteryInCharge()
        {
            Logger.Info("Enter");

            return BatteryHelper.Service.BatteryInCharging();
        }
    }
}
