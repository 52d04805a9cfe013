/*
 * Looks up Android resources by name and builds icon names for measurement categories. The icon
 * helpers only compose names from the lowercased category code, an optional color suffix and a dp
 * size, which GetDrawableId can then resolve to an id. The Black overloads first reduce a
 * measurement, value or type to its category.
 */
using Android.Content;
using garderen.Domain;
using garderen.Helpers;

namespace garderen.Droid.Helpers
{
    public static class ResourceHelper
    {
        #region Const Variables

        private const string TYPE_DRAWABLE = "drawable";

        #endregion // Const Variables

        /// <summary>
        /// Returns drawable id
        /// </summary>
        /// <param name="context">Context</param>
        /// <param name="name">Resource name</param>
        /// <returns>The resource identifier</returns>
        public static int GetDrawableId(Context context, string name)
        {
            // Returns 0 both for a null context and for an unknown name; only the second case logs
            // a warning.
            var result = 0;
            if (context != null)
            {
                result = context.Resources.GetIdentifier(name, TYPE_DRAWABLE, context.PackageName);
                if (result == 0)
                {
                    Logger.Warn("Cannot find drawable with name: {0}", name);
                }
            }

            return result;
        }

        public static string GetIconName(MeasurementCategory measurementCategory, int dp, string suffix = null)
        {
            // The separator grows to hold the suffix: code "BP", dp 24 and suffix "white" give
            // ic_bp_white_24dp, and no suffix gives ic_bp_24dp.
            var s = "_";
            if (!string.IsNullOrEmpty(suffix))
            {
                s = s + suffix + "_";
            }

            return $"ic_{measurementCategory.Code.ToLower()}{s}{dp}dp";
        }

        /// <summary>
        /// Defaults differ: white icons default to 48 dp and black ones to 24 dp, while the
        /// Measurement and MeasurementValue overloads require dp.
        /// </summary>
        public static string GetWhiteIconName(MeasurementCategory measurementCategory, int dp = 48)
        {
            return GetIconName(measurementCategory, dp, "white");
        }

        public static string GetBlackIconName(MeasurementCategory measurementCategory, int dp = 24)
        {
            return GetIconName(measurementCategory, dp, "black");
        }

        public static string GetBlackIconName(Measurement measurement, int dp)
        {
            return GetBlackIconName(measurement.MeasurementCategory, dp);
        }

        public static string GetBlackIconName(MeasurementValue measurementValue, int dp)
        {
            // Goes through the value's type to reach its category, so MeasurementType must be set.
            return GetBlackIconName(measurementValue.MeasurementType.MeasurementCategory, dp);
        }

        public static string GetBlackIconName(MeasurementType measurementType, int dp = 24)
        {
            return GetBlackIconName(measurementType.MeasurementCategory, dp);
        }

        public static string GetStringByName(Context context, string name)
        {
            // A missing name gives id 0: after the warning it returns null, so callers such as the
            // Translator can fall back to their default.
            var result = context.Resources.GetIdentifier(name, "string", context.PackageName);
            if (result == 0)
            {
                Logger.Warn("Cannot find string with name: {0}", name);
                return null;
            }

            return context.GetString(result);
        }
    }
}
