/*
 * Keeps an offline JSON cache for the current user in preferences. A measurement saved without a
 * connection goes into a pending queue and is also merged into that category's history and into
 * the list of latest measurements per category, so readers of the cache see it everywhere. Keys
 * containing {0} and {1} are filled with category and user ids through string.Format.
 * UserHelper.CurrentUser must be set before any measurement method is used.
 */
using System.Collections.Generic;
using System.Linq;
using garderen.Domain;

namespace garderen.Helpers
{
    public static class OfflineHelper
    {
        /// <summary>
        /// This prefix keeps the cache apart from the SHARED_PREFERENCES_ keys in PreferenceHelper,
        /// so cache entries and settings never share a key.
        /// </summary>
        private static string PREFIX = "OFFLINE_";

        public const string MEASUREMENT_CATEGORIES = "MEASUREMENT_CATEGORIES";
        public const string MEASUREMENT_TYPES = "MEASUREMENT_TYPES";
        public const string RANGES = "RANGES";
        public const string CURRENT_USER = "CURRENT_USER";
        public const string CURRENT_DOCTOR = "CURRENT_DOCTOR";

        public const string LAST_MEASUREMENTS_BY_USER = "LAST_MEASUREMENTS_BY_USER_{0}";
        public const string LAST_MEASUREMENTS_BY_CATEGORY_AND_USER = "LAST_MEASUREMENTS_BY_CATEGORY_{0}_AND_USER_{1}";
        public const string MEASUREMENTS_TO_SAVE_BY_USER = "MEASUREMENTS_TO_SAVE_BY_USER_{0}";

        public static void Save(string key, object obj)
        {
            Logger.Info("Key: {0}", key);
            // The whole object is serialised each time and replaces any earlier value under the
            // key.
            var json = JsonHelper.ToJson(obj);
            PreferenceHelper.Service.SetString(PREFIX + key, json);
        }

        /// <summary>
        /// Returns default(T), which is null for lists, when the key is missing, the stored text is
        /// empty, or reading or parsing throws; errors are logged, not raised. Each call
        /// deserialises a new object, so callers may change it without touching the stored copy
        /// until they Save it.
        /// </summary>
        public static T Get<T>(string key)
        {
            try
            {
                Logger.Info("Key: {0}", key);
                var json = PreferenceHelper.Service.GetString(PREFIX + key, null);
                if (!string.IsNullOrEmpty(json))
                {
                    return JsonHelper.FromJson<T>(json);
                }
            }
            catch (System.Exception je)
            {
                Logger.Error(je, "");
            }
            return default(T);
        }

        /// <summary>
        /// Returns a new list. A null measurements list gives an empty result, whatever is queued.
        /// When a queue exists, Union adds the queued items of the category and drops repeats by
        /// the default equality of Measurement.
        /// </summary>
        public static List<Measurement> MergeMeasurementsByCategoryWithMeasurementsToSave(MeasurementCategory category, List<Measurement> measurements)
        {
            Logger.Info("Category name: {0}", category.Name);
            var mergedMeasurements = new List<Measurement>();
            if (measurements != null)
            {
                var measurementsToSave = GetMeasurementsToSaveByCategory(category);
                if (measurementsToSave != null)
                {
                    mergedMeasurements = measurements.Union(measurementsToSave).ToList();
                }
                else if (measurements.Count > 0)
                {
                    mergedMeasurements.AddRange(measurements);
                }
            }

            // Sorts by ascending Date. List.Sort is not stable, so measurements with equal dates
            // may change order.
            mergedMeasurements.Sort((a, b) => a.Date.CompareTo(b.Date));
            return mergedMeasurements;
        }

        public static Measurement GetLastMeasurementByCategory(MeasurementCategory category)
        {
            if (category == null)
            {
                Logger.Warn("Category is null");
                return null;
            }
            Logger.Info("Category name: {0}", category.Name);
            var measurements = Get<List<Measurement>>(string.Format(LAST_MEASUREMENTS_BY_USER, UserHelper.CurrentUser.Id));
            if (measurements == null)
            {
                return null;
            }
            // Scans in stored order and returns the first entry whose category Equals the given
            // one, or null when nothing matches or nothing is cached.
            for (int i = 0; i < measurements.Count; i++)
            {
                if (measurements[i].MeasurementCategory.Equals(category))
                {
                    return measurements[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Changes the caller's list in place and then stores it as the latest measurements of the
        /// current user, so the caller sees the queued items too.
        /// </summary>
        public static void UpdateLastMeasurementsWithMeasurementsToSave(List<Measurement> measurements)
        {
            Logger.Info($"Enter");
            MergeLastMeasurementsWithMeasurementsToSave(measurements);
            Save(string.Format(LAST_MEASUREMENTS_BY_USER, UserHelper.CurrentUser.Id), measurements);
        }

        /// <summary>
        /// The order matters. The measurement is queued first because UpdateMeasurementsByCategory
        /// rebuilds the category list from the queue; the latest list is updated after that.
        /// IsOffline is set before queuing, so it is stored with the record.
        /// </summary>
        public static void SaveMeasurement(Measurement measurement)
        {
            measurement.IsOffline = true;
            UpdateMeasurementsToSave(measurement);
            UpdateMeasurementsByCategory(measurement);
            UpdateLastMeasurements(measurement);
        }

        private static void UpdateMeasurementsByCategory(Measurement measurement)
        {
            // Each call merges the whole queue for the category again, so whether earlier queued
            // items appear only once depends on how Measurement defines equality.
            var measurementsByCategory = Get<List<Measurement>>(string.Format(LAST_MEASUREMENTS_BY_CATEGORY_AND_USER, measurement.MeasurementCategory.Id, UserHelper.CurrentUser.Id));
            measurementsByCategory = MergeMeasurementsByCategoryWithMeasurementsToSave(measurement.MeasurementCategory, measurementsByCategory);
            Save(string.Format(LAST_MEASUREMENTS_BY_CATEGORY_AND_USER, measurement.MeasurementCategory.Id, UserHelper.CurrentUser.Id), measurementsByCategory);
        }

        private static void UpdateMeasurementsToSave(Measurement measurement)
        {
            var measurements = Get<List<Measurement>>(string.Format(MEASUREMENTS_TO_SAVE_BY_USER, UserHelper.CurrentUser.Id));
            if (measurements == null)
            {
                measurements = new List<Measurement>();
            }
            // Appends without checking for duplicates, so saving the same measurement twice queues
            // it twice.
            measurements.Add(measurement);
            Save(string.Format(MEASUREMENTS_TO_SAVE_BY_USER, UserHelper.CurrentUser.Id), measurements);
        }

        private static void UpdateLastMeasurements(Measurement lastMeasurement)
        {
            Logger.Info($"Enter");
            var measurements = Get<List<Measurement>>(string.Format(LAST_MEASUREMENTS_BY_USER, UserHelper.CurrentUser.Id));
            if (measurements == null)
            {
                measurements = new List<Measurement>();
            }

            bool added = false;
            // Replaces the first entry with the same category regardless of its date; otherwise
            // the measurement is appended, adding one entry for a new category.
            for (int i = 0; i < measurements.Count; i++)
            {
                if (measurements[i].MeasurementCategory.Equals(lastMeasurement.MeasurementCategory))
                {
                    measurements[i] = lastMeasurement;
                    added = true;
                    break;
                }
            }
            if (!added)
            {
                measurements.Add(lastMeasurement);
            }

            // An ordinal comparison sorts by character code, so "Zinc" comes before "apple".
            measurements.Sort((a, b) => string.Compare(a.MeasurementCategory.Name, b.MeasurementCategory.Name, System.StringComparison.Ordinal));

            Save(string.Format(LAST_MEASUREMENTS_BY_USER, UserHelper.CurrentUser.Id), measurements);
        }

        /// <summary>
        /// Works on the caller's list. A null list or an empty queue leaves it as it is.
        /// </summary>
        private static void MergeLastMeasurementsWithMeasurementsToSave(List<Measurement> measurements)
        {
            if (measurements == null)
            {
                Logger.Warn("OnlineMeasurements is null");
                return;
            }
            var measurementsToSave = Get<List<Measurement>>(string.Format(MEASUREMENTS_TO_SAVE_BY_USER, UserHelper.CurrentUser.Id));
            if (measurementsToSave == null || measurementsToSave.Count == 0)
            {
                return;
            }
            foreach (var measurementToSave in measurementsToSave)
            {
                // Sets IsOffline only on the deserialised copy; the stored queue is not rewritten
                // here.
                measurementToSave.IsOffline = true;
                bool added = false;

                for (int i = 0; i < measurements.Count; i++)
                {
                    var m2 = measurements[i];
                    if (m2.MeasurementCategory.Equals(measurementToSave.MeasurementCategory))
                    {
                        // An entry is replaced only if it is strictly older: an entry from 10:00
                        // gives way to a queued one from 11:00. Otherwise the search goes on, and
                        // if nothing was replaced the queued item is appended.
                        if (m2.Date.CompareTo(measurementToSave.Date) < 0)
                        {
                            measurements[i] = measurementToSave;
                            added = true;
                            break;
                        }
                    }
                }

                if (!added)
                {
                    measurements.Add(measurementToSave);
                }
            }
            measurements.Sort((a, b) => string.Compare(a.MeasurementCategory.Name, b.MeasurementCategory.Name, System.StringComparison.Ordinal));
        }

        public static List<Measurement> GetMeasurementsToSaveByCategory(MeasurementCategory category)
        {
            Logger.Info("Category name: {0}", category.Name);
            var measurements = Get<List<Measurement>>(string.Format(MEASUREMENTS_TO_SAVE_BY_USER, UserHelper.CurrentUser.Id));
            if (measurements != null)
            {
                // Walks backwards so RemoveAt never shifts an element not yet visited. The result
                // is null when nothing is queued and an empty list when no item matches.
                for (int i = measurements.Count - 1; i >= 0; i--)
                {
                    if (!measurements[i].MeasurementCategory.Equals(category))
                    {
                        measurements.RemoveAt(i);
                    }
                }
            }
            return measurements;
        }
    }
}
