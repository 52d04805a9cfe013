/*
 * Abstract base for screens that enter a measurement: subclasses supply the values and the date,
 * and this class builds, checks and saves the measurement. OnCreate reads the category from a JSON
 * intent extra and loads its measurement type lists from SharedData; a failure is reported through
 * ManageError and leaves those lists null. DoSave calls SaveMeasurement, which builds the
 * measurement with GetMeasurement and rejects values outside the configured ranges with a message.
 * Otherwise it saves under the loading overlay. DoSave sets Result.Ok and finishes the activity
 * only when the save returns true.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using garderen.Domain;
using Range = garderen.Domain.Range;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Network;

namespace garderen.Droid.Activities
{
    /// <summary>
    /// Orientation and screen-size changes are handled in place, so the activity is not recreated
    /// and the entered values survive rotation.
    /// </summary>
    [Activity(Label = "BaseMeasurementActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public abstract class BaseMeasurementActivity : BaseActivity
    {
        /// <summary>
        /// Intent extra that carries the category as JSON; it is read in OnCreate.
        /// </summary>
        public const string EXTRA_MEASUREMENT_CATEGORY = "EXTRA_MEASUREMENT_CATEGORY";

        protected MeasurementCategory mMeasurementCategory;
        protected List<MeasurementType> mMeasurementTypes;
        protected List<MeasurementType> mScalarMeasurementTypes;
        protected List<MeasurementType> mCalculatedMeasurementTypes;
        protected Dictionary<string, Threshold> mNormalThresholds;

        protected abstract List<MeasurementValue> GetMeasurementValues();

        protected abstract DateTime GetMeasurementDate();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            try
            {
                mMeasurementCategory = JsonHelper.FromJson<MeasurementCategory>(Intent.GetStringExtra(EXTRA_MEASUREMENT_CATEGORY));
                mMeasurementTypes = SharedData.GetMeasurementTypesByCategory(mMeasurementCategory);
                mScalarMeasurementTypes = SharedData.GetScalarMeasurementTypesByCategory(mMeasurementCategory);
                mCalculatedMeasurementTypes = SharedData.GetCalculatedMeasurementTypesByCategory(mMeasurementCategory);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// A false result leaves the activity open; any message has already been shown by
        /// SaveMeasurement.
        /// </summary>
        protected async Task DoSave()
        {
            Logger.Info("Enter");

            bool result = await SaveMeasurement();

            if (result)
            {
                SetResult(Result.Ok);
                Finish();
            }
        }

        /// <summary>
        /// The patient is a new User holding only the current user's id, info and birth date.
        /// Calculate runs last, once the values and category are set, and receives all of the
        /// category's measurement types.
        /// </summary>
        protected Measurement GetMeasurement()
        {
            Logger.Info("Enter");

            Measurement measurement = new Measurement();
            measurement.Date = GetMeasurementDate();
            measurement.Patient = new User
            {
                Id = UserHelper.CurrentUser.Id,
                UserInfo = UserHelper.CurrentUser.UserInfo,
                BirthDate = UserHelper.CurrentUser.BirthDate
            };
            measurement.MeasurementCategory = mMeasurementCategory;
            measurement.MeasurementValues = GetMeasurementValues();
            measurement.UserGroup = UserHelper.CurrentWorkingGroup;
            measurement.Calculate(mMeasurementTypes);

            return measurement;
        }

        protected async Task<bool> SaveMeasurement()
        {
            Logger.Info("Enter");

            Domain.Measurement measurement = null;

            try
            {
                measurement = GetMeasurement();

                bool any = false;
                StringBuilder sb = new StringBuilder();

                // Every value is compared with every range of the same type id, and each breach
                // adds one line. The test uses Min and Max, but the message shows ConvertedMin or
                // ConvertedMax formatted as #,0.##, which means thousands separators and up to two
                // decimals, with the value's unit. For example, a value of 300 against a range
                // with Max 250 appends the above-limit text.
                foreach (MeasurementValue measurementValue in measurement.MeasurementValues)
                {
                    foreach (Range r in SharedData.Ranges)
                    {
                        if (r.MeasurementType.Id == measurementValue.MeasurementType.Id)
                        {
                            if (measurementValue.Value < r.Min)
                            {
                                any = true;
                                sb.Append(string.Format(this.GetString(Resource.String.measurement_value_below_limit), measurementValue.MeasurementType.TranslatedName, r.ConvertedMin.ToString("#,0.##"), measurementValue.GetMeasurementUnit()));
                            }
                            else if (measurementValue.Value > r.Max)
                            {
                                any = true;
                                sb.Append(string.Format(this.GetString(Resource.String.measurement_value_above_limit), measurementValue.MeasurementType.TranslatedName, r.ConvertedMax.ToString("#,0.##"), measurementValue.GetMeasurementUnit()));
                            }
                        }
                    }
                }

                // All breaches are shown together, and nothing is sent.
                if (any)
                {
                    ShowMessage(sb.ToString(), this.GetString(Resource.String.measurement_value_invalid));
                    return false;
                }

                // Turned on only after the checks pass; the finally block turns it off on every
                // path, including the early return above.
                SetLoading(true);

                MeasurementSaveStates result = await measurement.Save();

                // CannotSave and CannotSaveOutOfRange become exceptions so the handler below shows
                // them and returns false.
                if (result == MeasurementSaveStates.CannotSave)
                {
                    throw new GarderenException(GetString(Resource.String.error_cannot_save_measurement));
                }
                else if (result == MeasurementSaveStates.CannotSaveOutOfRange)
                {
                    throw new GarderenException(GetString(Resource.String.error_cannot_save_out_of_range));
                }

                return true;
            }
            catch (System.Net.WebException ex)
            {
                // A WebException is reported as an error only when the device is online. Offline,
                // the outcome depends on the latest network state.
                bool isOnline = await NetworkHelper.IsOnline();

                if (!isOnline)
                {
                    if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
                    {
                        UIHelper.ShowLoginActivity(this, true);
                        return false;
                    }
                    else if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
                    {
                        // Retries the whole save, checks included, while the network state is
                        // LoginRenewed, with no limit on retries.
                        return await SaveMeasurement();
                    }
                    else
                    {
                        // Otherwise the measurement is stored through OfflineHelper and the save
                        // counts as a success, so DoSave still finishes the activity.
                        UIHelper.ShowServicesUnavailable(this);
                        OfflineHelper.SaveMeasurement(measurement);
                        return true;
                    }
                }
                else
                {
                    ManageError(ex);
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
            finally
            {
                SetLoading(false);
            }

            // Reached after ManageError in either catch.
            return false;
        }
    }
}
