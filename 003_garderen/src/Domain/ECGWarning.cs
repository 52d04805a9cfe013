/*
 * Holds three ECG device warning flags and counts the warnings raised as the flags are set.
 */
namespace garderen.Domain
{
    public class ECGWarning
    {
        bool mLowBattery;

        public bool LowBattery
        {
            get
            {
                return mLowBattery;
            }
            set
            {
                // Each assignment of true adds one to WarningNumber, so setting a flag true twice
                // counts two, and setting it false never lowers the count.
                mLowBattery = value;
                if (mLowBattery)
                {
                    WarningNumber++;
                }
            }
        }

        bool mInChargeBattery;

        public bool InChargeBattery
        {
            get
            {
                return mInChargeBattery;
            }
            set
            {
                mInChargeBattery = value;
                if (mInChargeBattery)
                {
                    WarningNumber++;
                }
            }
        }

        bool mAirModeNotEnable;

        public bool AirModeNotEnable
        {
            get
            {
                return mAirModeNotEnable;
            }
            set
            {
                mAirModeNotEnable = value;
                if (mAirModeNotEnable)
                {
                    WarningNumber++;
                }
            }
        }

        /// <summary>
        /// It starts at zero, and only the three flag setters can change it.
        /// </summary>
        public int WarningNumber { get; private set; }
    }
}
