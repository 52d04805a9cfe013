using System;
using System.Collections.Generic;
using garderen.Domain;

namespace garderen
{
    /// <summary>
    /// Values shared by the screens: lead names, display defaults, ABPM presets, category rules
    /// and the default date ranges of the measurement lists.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Names of the lead slots in the dongles' order.
        /// </summary>
        public static readonly string[] LEAD_NAMES = { "I", "II", "III", "aVR", "aVL", "aVF", "V1", "V2", "V3", "V4", "V5", "V6" };

        /// <summary>
        /// A new object on every read, because callers change the settings they get.
        /// </summary>
        public static EcgSettings DefaultEcgSettings => new EcgSettings
        {
            MmSec = 25,
            MmPerMVolt = 10,
            Filter = 40,
            Zoom = 1,
            FilterEnable = true
        };

        public static readonly AbpmHolterPreconfiguredSetting ABPM_HOLTER_ADULT_CONFIG = new AbpmHolterPreconfiguredSetting
        {
            InitialPressure = 160,
            MaxInflatedPressure = 260,
            DayInterval = 15,
            NightInterval = 30
        };

        public static readonly AbpmHolterPreconfiguredSetting ABPM_HOLTER_OBESE_CONFIG = new AbpmHolterPreconfiguredSetting
        {
            InitialPressure = 180,
            MaxInflatedPressure = 280,
            DayInterval = 15,
            NightInterval = 30
        };

        public static readonly AbpmHolterPreconfiguredSetting ABPM_HOLTER_PEDIATRIC_CONFIG = new AbpmHolterPreconfiguredSetting
        {
            InitialPressure = 120,
            MaxInflatedPressure = 180,
            DayInterval = 20,
            NightInterval = 30
        };

        /// <summary>
        /// Category codes the app drops from the lists it loads. Every code the server sends has a
        /// screen (ECG, ABPM and HLT are handled apart), so none is dropped.
        /// </summary>
        public static readonly IEnumerable<string> EXCLUDED_MEASUREMENT_CATEGORY_CODES = new string[0];

        /// <summary>
        /// Fields a manual measurement needs, by category code and measurement type id.
        /// </summary>
        public static readonly IEnumerable<MandatoryMeasurementField> MANDATORY_MEASUREMENT_FIELDS = new[]
        {
            // Systolic and diastolic.
            new MandatoryMeasurementField("BLPR", LogicalOperators.And, new[] { "491998cc-8b4f-4e84-8c51-1c2485fb1846", "3d5837ed-5959-4f93-bcd5-7b767a313bb3" }),
            // Glucose or cholesterol.
            new MandatoryMeasurementField("GLCS", LogicalOperators.Or, new[] { "79185c9e-2b6c-4367-9f5c-6d68789349e2", "e63f6e2c-9f22-4c57-8c50-7f7bd0f5dee7" }),
            // Oxygen saturation.
            new MandatoryMeasurementField("SPO2", LogicalOperators.And, new[] { "d7bf4f57-31d0-4253-ac62-ba21464e8a03" }),
            // Body temperature.
            new MandatoryMeasurementField("TEMP", LogicalOperators.And, new[] { "6b5d01f7-38ff-4c33-b24b-655c39e5d3d2" }),
            // Weight.
            new MandatoryMeasurementField("WGHT", LogicalOperators.And, new[] { "59f103ff-cc6c-4d6c-b210-f00f5eda129c" })
        };

        public static DateTime MeasurementsDefaultFromDate => DateTime.Today.AddMonths(-1);

        public static DateTime MeasurementsDefaultToDate => DateTime.Today;

        public static DateTime MeasurementsHistoryFromDate => DateTime.Today.AddYears(-1);
    }
}
