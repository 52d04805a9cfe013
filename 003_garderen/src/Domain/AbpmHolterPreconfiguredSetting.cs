/*
 * Plain settings object with no serialization attributes and no logic: integer pressure limits and
 * three time windows (day, night and special), each given by a start and end hour as a fractional
 * number and an interval in minutes.
 */
namespace garderen.Domain
{
    /// <summary>
    /// With the example values, night runs from 22 to 6.5, so a start can be larger than its end
    /// and the window crosses midnight. Nothing here checks the order of any start and end, or that
    /// a minimum stays below its maximum.
    /// </summary>
    public class AbpmHolterPreconfiguredSetting
    {
        public int InitialPressure { get; set; }
        public int MaxInflatedPressure { get; set; }
        public int MaxSystolicPressure { get; set; }
        public int MinSystolicPressure { get; set; }
        public int MaxDiastolicPressure { get; set; }
        public int MinDiastolicPressure { get; set; }

        /// <summary>
        /// Time in HH:MM
        /// 6:30h = 6.0h + 30/60 = 6.5
        /// </summary>
        public double DayStart { get; set; }

        /// <summary>
        /// Time in HH:MM
        /// 6:30h = 6.0h + 30/60 = 6.5
        /// </summary>
        public double DayEnd { get; set; }

        /// <summary>
        /// Minutes
        /// </summary>
        public int DayInterval { get; set; }

        /// <summary>
        /// Time in HH:MM
        /// 22h = 22.0 + 0/60 = 22
        /// </summary>
        public double NightStart { get; set; }

        /// <summary>
        /// Time in HH:MM
        /// 6:30h = 6.0h + 30/60 = 6.5
        /// </summary>
        public double NightEnd { get; set; }

        /// <summary>
        /// Minutes
        /// </summary>
        public int NightInterval { get; set; }

        /// <summary>
        /// Time in HH:MM
        /// 6:30h = 6.0h + 30/60 = 6.5
        /// </summary>
        public double SpecialStart { get; set; }

        /// <summary>
        /// Time in HH:MM
        /// 6:30h = 6.0h + 30/60 = 6.5
        /// </summary>
        public double SpecialEnd { get; set; }

        /// <summary>
        /// Minutes
        /// </summary>
        public int SpecialInterval { get; set; }
    }
}
