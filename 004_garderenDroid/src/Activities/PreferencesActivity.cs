/*
 * Shows the user's stored settings as segmented radio groups plus a three-column grid of checkable
 * measurement categories, and writes the choices back to UserPreferences.Instance on save. Each
 * enum setting maps to a group by using its integer value as the child index, both when checking a
 * button in OnCreate and when reading FindCheckedIndex in DoSave. The button order in the layout
 * must therefore follow the enum value order. DoSave stores everything, returns an Ok result and
 * closes the screen.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Widget;
using Bindings.CrashlyticsKit;
using System;
using System.Threading.Tasks;
using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Helpers;

namespace garderen.Droid.Activities
{
    [Activity(Label = "PreferencesActivity", ConfigurationChanges = ConfigChanges.Locale | ConfigChanges.Orientation)]
    public class PreferencesActivity : BaseActivity
    {
        /// <summary>
        /// Each group's radio buttons sit at the positions equal to the values of the enum that
        /// group edits.
        /// </summary>
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mEcgTypesSegmentedGroup;
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mEcgShowRealTimeSegmentedGroup;
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mAbpmTypesSegmentedGroup;
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mEcgWarningSegmentedGroup;
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mLanguagesSegmentedGroup;
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mTemperatureUnitsSegmentedGroup;
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mGlucoseAndCholesterolUnitsSegmentedGroup;
        protected Info.Hoang8f.Android.Segmented.SegmentedGroup mWeightUnitsSegmentedGroup;

        protected Button mSaveButton;

        protected RecyclerView mRecyclerView;
        protected CheckableMeasurementCategoryAdapter mAdapter;

        protected RelativeLayout mLiveCapturePreferencesContainer;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            Crashlytics.SetString("activity", "PreferencesActivity");

            SetContentView(Resource.Layout.PreferencesActivity);

            try
            {
                Initialize(GetString(Resource.String.preferences), HomeButtonStyles.Back);

                mLiveCapturePreferencesContainer = FindViewById<RelativeLayout>(Resource.Id.preferences_live_capture);

                mEcgTypesSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_ecg_types);

                // Unknown means nothing chosen yet, so no button is checked; every other value is
                // used directly as a child index and must exist in the layout.
                if(UserPreferences.Instance.EcgTypes != EcgTypes.Unknown)
                {
                    ((RadioButton)mEcgTypesSegmentedGroup.GetChildAt((int)UserPreferences.Instance.EcgTypes)).Checked = true;
                }

                // EcgShowRealTime and EcgWarningEnable have no Unknown check, so every stored value
                // must map to a button.
                mEcgShowRealTimeSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_ecg_show_real_time_yes_no);
                ((RadioButton)mEcgShowRealTimeSegmentedGroup.GetChildAt((int)UserPreferences.Instance.EcgShowRealTime)).Checked = true;

                // Like the ECG types, an Unknown value leaves every button unchecked.
                mAbpmTypesSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_abpm_types);

                if (UserPreferences.Instance.AbpmTypes != AbpmTypes.Unknown)
                {
                    ((RadioButton)mAbpmTypesSegmentedGroup.GetChildAt((int)UserPreferences.Instance.AbpmTypes)).Checked = true;
                }

                mEcgWarningSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_ecg_warnings);
                ((RadioButton)mEcgWarningSegmentedGroup.GetChildAt((int)UserPreferences.Instance.EcgWarningEnable)).Checked = true;

                mLanguagesSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_languages);
                if (UserPreferences.Instance.Language != Languages.Unknown)
                {
                    ((RadioButton)mLanguagesSegmentedGroup.GetChildAt((int)UserPreferences.Instance.Language)).Checked = true;
                }

                mTemperatureUnitsSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_temperature_units);
                if (UserPreferences.Instance.TemperatureUnit != TemperatureUnits.Unknown)
                {
                    ((RadioButton)mTemperatureUnitsSegmentedGroup.GetChildAt((int)UserPreferences.Instance.TemperatureUnit)).Checked = true;
                }

                mGlucoseAndCholesterolUnitsSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_glucose_and_cholesterol_units);
                if (UserPreferences.Instance.GlucoseAndCholesterolUnit != GlucoseAndCholesterolUnits.Unknown)
                {
                    ((RadioButton)mGlucoseAndCholesterolUnitsSegmentedGroup.GetChildAt((int)UserPreferences.Instance.GlucoseAndCholesterolUnit)).Checked = true;
                }

                mWeightUnitsSegmentedGroup = FindViewById<Info.Hoang8f.Android.Segmented.SegmentedGroup>(Resource.Id.preferences_weight_units);
                if (UserPreferences.Instance.WeightUnit != WeightUnits.Unknown)
                {
                    ((RadioButton)mWeightUnitsSegmentedGroup.GetChildAt((int)UserPreferences.Instance.WeightUnit)).Checked = true;
                }

                // The adapter is built only while still null and is fed the category list from the
                // stored preferences.
                if (mAdapter == null)
                {
                    mAdapter = new CheckableMeasurementCategoryAdapter(this, UserPreferences.Instance.CheckableMeasurementCategories);
                    // A tap flips Checked on the item at that position and redraws the whole grid.
                    mAdapter.ItemClick += delegate (object sender, int position)
                    {
                        CheckableMeasurementCategoryAdapter adapter = sender as CheckableMeasurementCategoryAdapter;
                        adapter.MeasurementCategories[position].Checked = !adapter.MeasurementCategories[position].Checked;
                        adapter.NotifyDataSetChanged();
                    };
                }

                mRecyclerView = FindViewById<RecyclerView>(Resource.Id.preferences_recyclerView);
                // The NestedScrollingEnabled setter is used only on API level 21 and above, where
                // it turns off the grid's own nested scrolling.
                if ((int)Build.VERSION.SdkInt >= 21)
                {
                    mRecyclerView.NestedScrollingEnabled = false;
                }

                mRecyclerView.SetAdapter(mAdapter);
                // Three columns, filled vertically and not reversed.
                mRecyclerView.SetLayoutManager(new GridLayoutManager(this, 3, GridLayoutManager.Vertical, false));

                mSaveButton = FindViewById<Button>(Resource.Id.preferences_save);
                // The Task returned by DoSave is discarded here, so its errors are handled by the
                // try block inside DoSave.
                mSaveButton.Click += delegate { DoSave(); };

                // The resource text must be "true" or "false" in any case; anything else makes
                // Boolean.Parse throw, which the catch below reports through ManageError.
                bool hideLiveCapturePreferences = Boolean.Parse(GetString(Resource.String.hide_live_capture_preferences));
                if (hideLiveCapturePreferences)
                {
                    mLiveCapturePreferencesContainer.Visibility = Android.Views.ViewStates.Gone;
                }

            }
            catch (Exception ex)
            {
                ManageError(ex, null, true, true);
            }
        }

        /// <summary>
        /// Shows the loading state, then on a background task reads every group, saves, sets Ok and
        /// finishes. The finally block clears the loading state whether or not saving failed.
        /// </summary>
        protected async Task DoSave()
        {
            Logger.Info("Enter");
            try
            {
                SetLoading(true);

                await Task.Run(() =>
                {
                    // The checked position is cast straight to the enum, the reverse of the index
                    // mapping used in OnCreate.
                    UserPreferences.Instance.EcgTypes = (EcgTypes)UIHelper.FindCheckedIndex(mEcgTypesSegmentedGroup);
                    UserPreferences.Instance.EcgShowRealTime = (Enable)UIHelper.FindCheckedIndex(mEcgShowRealTimeSegmentedGroup);
                    UserPreferences.Instance.AbpmTypes = (AbpmTypes)UIHelper.FindCheckedIndex(mAbpmTypesSegmentedGroup);
                    UserPreferences.Instance.EcgWarningEnable = (Enable)UIHelper.FindCheckedIndex(mEcgWarningSegmentedGroup);
                    UserPreferences.Instance.Language = (Languages)UIHelper.FindCheckedIndex(mLanguagesSegmentedGroup);
                    UserPreferences.Instance.TemperatureUnit = (TemperatureUnits)UIHelper.FindCheckedIndex(mTemperatureUnitsSegmentedGroup);
                    UserPreferences.Instance.GlucoseAndCholesterolUnit = (GlucoseAndCholesterolUnits)UIHelper.FindCheckedIndex(mGlucoseAndCholesterolUnitsSegmentedGroup);
                    UserPreferences.Instance.WeightUnit = (WeightUnits)UIHelper.FindCheckedIndex(mWeightUnitsSegmentedGroup);
                    UserPreferences.Instance.Save();

                    // The activity that opened this screen receives Ok only after
                    // UserPreferences.Instance.Save has returned.
                    SetResult(Result.Ok);

                    Finish();
                });

            }
            catch (Exception ex)
            {
                ManageError(ex, null, true, true);
            }
            finally
            {
                SetLoading(false);
            }
        }
    }
}
