/*
 * Keeps the user's settings in one lazily created singleton. The constructor loads each value from
 * PreferenceHelper with a default, properties change only in memory, and nothing is persisted
 * until Save writes every value back. Reset restores the constructor defaults and saves. Category
 * visibility is built on first access from SharedData's categories, each checked unless stored
 * otherwise, and the visibility queries read from that list.
 */
using System.Collections.Generic;

namespace garderen.Domain
{
    public enum EcgTypes
    {
        Unknown = -1,

        Usb,
        Bluetooth,
    }

    /// <summary>
    /// Yes is 0 and No is 1, the integers persisted for the two Enable settings.
    /// </summary>
    public enum Enable
    {
        Yes = 0,

        No,
    }

    public enum AbpmTypes
    {
        Unknown = -1,

        A,
        B,
    }

    public enum Languages
    {
        Unknown = -1,

        English,
        Italian,
    }

    /// <summary>
    /// Unknown is -1, so F is 0 and C is 1; since Save stores these integers, reordering or
    /// inserting members changes what previously saved settings mean, and the same holds for the
    /// other enums here.
    /// </summary>
    public enum TemperatureUnits
    {
        Unknown = -1,

        F,
        C,
    }

    public enum GlucoseAndCholesterolUnits
    {
        Unknown = -1,

        mg_dL,
        mmol_L,
    }

    public enum WeightUnits
    {
        Unknown = -1,

        Kg,
        Lb,
        St,
    }

    public class UserPreferences
    {
        public EcgTypes EcgTypes { get; set; }

        public Enable EcgShowRealTime { get; set; }

        public AbpmTypes AbpmTypes { get; set; }

        public Enable EcgWarningEnable { get; set; }

        public Languages Language { get; set; }

        public TemperatureUnits TemperatureUnit { get; set; }

        public GlucoseAndCholesterolUnits GlucoseAndCholesterolUnit { get; set; }

        public WeightUnits WeightUnit { get; set; }

        public string ImageAsString { get; set; }

        private List<CheckableMeasurementCategory> _checkableMeasurementCategories;
        /// <summary>
        /// Built once, and only when SharedData has at least one category; before that it returns
        /// null and retries on each access. Once built, it does not include categories added to
        /// SharedData later.
        /// </summary>
        public List<CheckableMeasurementCategory> CheckableMeasurementCategories
        {
            get
            {
                if (_checkableMeasurementCategories == null && SharedData.MeasurementCategories != null && SharedData.MeasurementCategories.Count > 0)
                {
                    _checkableMeasurementCategories = new List<CheckableMeasurementCategory>();
                    foreach (var measurementCategory in SharedData.MeasurementCategories)
                    {
                        // One stored flag per category Code, defaulting to checked, so a category
                        // with no saved flag is visible.
                        var isChecked = Helpers.PreferenceHelper.Instance.GetBoolean($"SHARED_PREFERENCES_MEASUREMENT_CATEGORY_{measurementCategory.Code}", true);

                        var checkableMeasurementCategory = new CheckableMeasurementCategory
                        {
                            Id = measurementCategory.Id,                         
                            Code = measurementCategory.Code,
                            Color = measurementCategory.Color,
                            Checked = isChecked
                        };

                        _checkableMeasurementCategories.Add(checkableMeasurementCategory);
                    }
                }

                return _checkableMeasurementCategories;
            }
        }

        private static UserPreferences _instance;
        /// <summary>
        /// Created on first access, which is when all stored values are read; later changes made
        /// through PreferenceHelper directly are not seen by this instance.
        /// </summary>
        public static UserPreferences Instance => _instance ?? (_instance = new UserPreferences());
        private UserPreferences()
        {
            // Each stored integer is cast straight to its enum; the second argument is the default
            // passed to GetInteger, and these defaults must match the ones in Reset.
            EcgTypes = (EcgTypes)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_ECG_TYPES", (int)EcgTypes.Bluetooth);
            EcgShowRealTime = (Enable)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_ECG_SHOW_REAL_TIME", (int)Enable.No);
            AbpmTypes = (AbpmTypes)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_ABPM_TYPES", (int)AbpmTypes.A);
            EcgWarningEnable = (Enable)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_ECG_WARNING_ENABLE", (int)Enable.No);
            Language = (Languages)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_LANGUAGE", (int)Languages.Italian);
            TemperatureUnit = (TemperatureUnits)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_TEMPERATURE_UNIT", (int)TemperatureUnits.C);
            GlucoseAndCholesterolUnit = (GlucoseAndCholesterolUnits)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_GLUCOSE_AND_CHOLESTEROL_UNIT", (int)GlucoseAndCholesterolUnits.mmol_L);
            WeightUnit = (WeightUnits)Helpers.PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_WEIGHT_UNIT", (int)WeightUnits.Kg);

            ImageAsString = Helpers.PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_IMAGE_AS_STRING");
        }

        /// <summary>
        /// Writes every value under the same keys the constructor reads. Reading
        /// CheckableMeasurementCategories here can build that list, and category flags are written
        /// only when it exists.
        /// </summary>
        public void Save()
        {
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_ECG_TYPES", (int)EcgTypes);
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_ECG_SHOW_REAL_TIME", (int)EcgShowRealTime);
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_ABPM_TYPES", (int)AbpmTypes);
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_ECG_WARNING_ENABLE", (int)EcgWarningEnable);
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_LANGUAGE", (int)Language);
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_TEMPERATURE_UNIT", (int)TemperatureUnit);
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_GLUCOSE_AND_CHOLESTEROL_UNIT", (int)GlucoseAndCholesterolUnit);
            Helpers.PreferenceHelper.Instance.SetInteger("SHARED_PREFERENCES_WEIGHT_UNIT", (int)WeightUnit);          
            Helpers.PreferenceHelper.Instance.SetString("SHARED_PREFERENCES_IMAGE_AS_STRING", ImageAsString);

            if (CheckableMeasurementCategories != null)
            {
                foreach (var checkableMeasurementCategory in CheckableMeasurementCategories)
                {
                    Helpers.PreferenceHelper.Instance.SetBoolean($"SHARED_PREFERENCES_MEASUREMENT_CATEGORY_{checkableMeasurementCategory.Code}", checkableMeasurementCategory.Checked);
                }
            }
        }

        /// <summary>
        /// Sets every field to the constructor's defaults, marks every category checked, then
        /// saves, so the defaults reach storage at once.
        /// </summary>
        public void Reset()
        {
            EcgTypes = EcgTypes.Bluetooth;
            EcgShowRealTime = Enable.No;
            AbpmTypes = AbpmTypes.A;
            EcgWarningEnable = Enable.No;          
            Language = Languages.Italian;
            TemperatureUnit = TemperatureUnits.C;
            GlucoseAndCholesterolUnit = GlucoseAndCholesterolUnits.mmol_L;
            WeightUnit = WeightUnits.Kg;
            ImageAsString = null;

            if (CheckableMeasurementCategories != null)
            {
                foreach (var checkableMeasurementCategory in CheckableMeasurementCategories)
                {
                    checkableMeasurementCategory.Checked = true;
                }
            }
            
            Save();
        }

        /// <summary>
        /// Searches the checkable list linearly with Equals; a category that is missing from the
        /// list, or unchecked, is hidden. The list must already be built, since a null list makes
        /// the foreach throw.
        /// </summary>
        public bool IsMeasurementCategoryVisible(MeasurementCategory category)
        {
            foreach (var measurementCategory in CheckableMeasurementCategories)
            {
                if (measurementCategory.Equals(category) && measurementCategory.Checked)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Filters SharedData's categories, keeping their order, and returns an empty list when
        /// none are loaded.
        /// </summary>
        public List<MeasurementCategory> GetVisibleMeasurementCategories()
        {
            var visibleMeasurementCategories = new List<MeasurementCategory>();

            // This guard also ensures the lazily built list exists before
            // IsMeasurementCategoryVisible iterates it, because that list is built whenever
            // SharedData has categories.
            if (SharedData.MeasurementCategories != null && SharedData.MeasurementCategories.Count > 0)
            {
                foreach (var measurementCategory in SharedData.MeasurementCategories)
                {
                    if (IsMeasurementCategoryVisible(measurementCategory))
                    {
                        visibleMeasurementCategories.Add(measurementCategory);
                    }
                }
            }

            return visibleMeasurementCategories;
        }

        /// <summary>
        /// Returns new objects for the visible categories only. With no argument, all of them come
        /// back checked; given a category, only the equal one is checked, so for visible A, B and C
        /// and argument B, only B is checked.
        /// </summary>
        public List<CheckableMeasurementCategory> GetVisibleCheckableMeasurementCategories(MeasurementCategory checkedMeasurementCategory = null)
        {
            var visibleCheckableMeasurementCategories = new List<CheckableMeasurementCategory>();

            if (SharedData.MeasurementCategories != null && SharedData.MeasurementCategories.Count > 0)
            {
                foreach (var measurementCategory in SharedData.MeasurementCategories)
                {
                    if (IsMeasurementCategoryVisible(measurementCategory))
                    {
                        var checkableMeasurementCategory = new CheckableMeasurementCategory
                        {
                            Id = measurementCategory.Id,
                            Code = measurementCategory.Code,
                            Color = measurementCategory.Color,
                            Checked = (checkedMeasurementCategory == null || measurementCategory.Equals(checkedMeasurementCategory))
                        };

                        visibleCheckableMeasurementCategories.Add(checkableMeasurementCategory);
                    }
                }
            }

            return visibleCheckableMeasurementCategories;
        }

        /// <summary>
        /// Unknown and any other value fall through to mmol/l, just as the next two methods fall
        /// back to °C and Kg.
        /// </summary>
        public string GetGlucoseAndCholesterolUnits()
        {
            switch (GlucoseAndCholesterolUnit)
            {
                case GlucoseAndCholesterolUnits.mg_dL:
                    return "mg/dl";
                case GlucoseAndCholesterolUnits.mmol_L:
                default:
                    return "mmol/l";
            }
        }

        public string GetTemperatureUnitAsString()
        {
            switch (TemperatureUnit)
            {
                case TemperatureUnits.F:
                    return "°F";
                case TemperatureUnits.C:
                default:
                    return "°C";
            }
        }

        public string GetWeightUnitAsString()
        {
            switch (WeightUnit)
            {
                case WeightUnits.Lb:
                    return "lb";
                case WeightUnits.St:
                    return "st";
                case WeightUnits.Kg:
                default:
                    return "Kg";
            }
        }

        /// <summary>
        /// Keeps one address per category Code; saving again overwrites it.
        /// </summary>
        public void SaveLatestBluetoothDeviceAddress(MeasurementCategory measurementCategory, string deviceAddress)
        {
            Helpers.PreferenceHelper.Instance.SetString($"SHARED_PREFERENCES_BLE_DEVICE_PREFIX_{measurementCategory.Code}", deviceAddress);
        }

        public string LoadLatestBluetoothDeviceAddress(MeasurementCategory measurementCategory)
        {
            return Helpers.PreferenceHelper.Instance.GetString($"SHARED_PREFERENCES_BLE_DEVICE_PREFIX_{measurementCategory.Code}");
        }
    }
}
