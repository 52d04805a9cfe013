/*
 * Shows a single measurement of one category: the values of its latest measurement in a list, plus
 * a chart of that category's measurements over the six months up to it. When a specific
 * measurement is supplied, it shows that measurement with patient details and loads nothing. Two
 * NewInstance overloads set the category and the optional measurement, and both survive recreation
 * as JSON in the saved-state bundle. LoadDataAsync takes the newer of the server's and the locally
 * stored last measurement, pages through the six-month window, merges unsaved local measurements
 * and caches the result, falling back to that cache when offline. The start and add buttons open
 * measurement activities for a result, and every result triggers a reload.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid.Activities;
using garderen.Droid.Adapters;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Network;
using OxyPlot.Xamarin.Android;

namespace garderen.Droid.Fragments
{
    public class MeasurementCategoryFragment : BaseFragment
    {
        #region Properties

        /// <summary>
        /// Keys for the saved-state bundle. The category key also names the extra passed to both
        /// measurement activities.
        /// </summary>
        public const string EXTRA_MEASUREMENT_CATEGORY = "EXTRA_MEASUREMENT_CATEGORY";
        public const string EXTRA_MEASUREMENT = "EXTRA_MEASUREMENT";
        public const string EXTRA_MEASUREMENT_TYPES = "EXTRA_MEASUREMENT_TYPES";

        /// <summary>
        /// Request codes for the two measurement activities. OnActivityResult treats both the same
        /// way.
        /// </summary>
        public const int REQUEST_ADD_MEASUREMENT = 0;
        public const int REQUEST_START_MEASUREMENT = 1;

        /// <summary>
        /// Required. OnSaveInstanceState, the title setup, the button handlers and the loads all
        /// dereference it without a null check.
        /// </summary>
        public MeasurementCategory MeasurementCategory { get; private set; }
        /// <summary>
        /// When non-null, the fragment shows only this measurement: nothing is loaded on creation
        /// or on refresh.
        /// </summary>
        public Measurement Measurement { get; private set; }

        protected TextView mMeasurementDate;
        protected RecyclerView mRecyclerView;
        protected Button mStartMeasurementButton;
        protected Button mAddMeasurementButton;
        protected SwipeRefreshLayout mRefresher;
        protected ViewGroup mPatientInfoLayout;
        protected PlotView mPlotView;

        protected MeasurementValueAdapter mAdapter;
        protected Measurement mLatestMeasurement;
        #endregion Properties

        #region Methods

        public static MeasurementCategoryFragment NewInstance(MeasurementCategory measurementCategory)
        {
            Logger.Info("Enter - Category name: {0}", measurementCategory.Name);
            var fragment = new MeasurementCategoryFragment { MeasurementCategory = measurementCategory };
            return fragment;
        }

        public static MeasurementCategoryFragment NewInstance(Measurement measurement)
        {
            Logger.Info("Enter - Measurement(json): {0}", measurement.ToJson());
            // The category is taken from the measurement itself, so both properties stay
            // consistent.
            var fragment = new MeasurementCategoryFragment { Measurement = measurement, MeasurementCategory = measurement.MeasurementCategory };
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "MeasurementCategoryFragment");

            try
            {
                // After recreation, the JSON written by OnSaveInstanceState replaces the
                // properties. A Measurement saved as null leaves a key holding null, which the
                // empty check skips, so Measurement stays null and the fragment goes back to
                // loading mode.
                if (savedInstanceState != null)
                {
                    if (savedInstanceState.ContainsKey(EXTRA_MEASUREMENT_CATEGORY))
                    {
                        var measurementCategoryTemp = savedInstanceState.GetString(EXTRA_MEASUREMENT_CATEGORY);
                        if (!string.IsNullOrEmpty(measurementCategoryTemp))
                        {
                            MeasurementCategory = measurementCategoryTemp.FromJson<MeasurementCategory>();
                        }
                    }
                    if (savedInstanceState.ContainsKey(EXTRA_MEASUREMENT))
                    {
                        var measurementTemp = savedInstanceState.GetString(EXTRA_MEASUREMENT);
                        if (!string.IsNullOrEmpty(measurementTemp))
                        {
                            Measurement = measurementTemp.FromJson<Measurement>();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            Logger.Info("Enter");

            base.OnSaveInstanceState(outState);

            outState.PutString(EXTRA_MEASUREMENT_CATEGORY, MeasurementCategory.ToJson());
            // Stores null when no measurement is shown. OnCreate then leaves Measurement unset.
            outState.PutString(EXTRA_MEASUREMENT, Measurement?.ToJson());
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "MeasurementCategoryFragment");

            var view = inflater.Inflate(Resource.Layout.MeasurementCategoryFragment, container, false);

            try
            {
                // Needed for OnCreateOptionsMenu to be called for this fragment.
                HasOptionsMenu = true;

                var whiteIconName = ResourceHelper.GetWhiteIconName(MeasurementCategory, 48);
                SetTitle(MeasurementCategory.TranslatedName, ResourceHelper.GetDrawableId(Activity, whiteIconName));

                mMeasurementDate = view.FindViewById<TextView>(Resource.Id.measurementCategory_date);
                mPlotView = view.FindViewById<PlotView>(Resource.Id.measurementCategory_chart);

                // Built once per instance. In loading mode its values are null until LoadDataAsync
                // assigns the latest measurement's values.
                if (mAdapter == null)
                {
                    Logger.Debug("mAdapter is null, creating...");
                    mAdapter = new MeasurementValueAdapter(Activity, Measurement?.MeasurementValues);
                }
                mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.measurementCategory_recyclerView);
                // FindViewById returns null when the inflated layout lacks the id, so each
                // optional view is wired only if present.
                if (mRecyclerView != null)
                {
                    mRecyclerView.SetAdapter(mAdapter);
                    mRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

                    // NestedScrollingEnabled is set only on Lollipop and later, matching the
                    // version check.
                    if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                    {
                        mRecyclerView.NestedScrollingEnabled = false;
                    }
                }

                mStartMeasurementButton = view.FindViewById<Button>(Resource.Id.measurementCategory_startMeasurement);
                if (mStartMeasurementButton != null)
                {
                    mStartMeasurementButton.Click += StartMeasurementButton_Click;
                }

                mAddMeasurementButton = view.FindViewById<Button>(Resource.Id.measurementCategory_addMeasurement);
                if (mAddMeasurementButton != null)
                {
                    mAddMeasurementButton.Click += AddMeasurementButton_Click;
                }

                mRefresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.measurementCategory_refresher);
                if (mRefresher != null)
                {
                    mRefresher.Refresh += delegate
                    {
                        // The spinner is stopped at once, and a refresh reloads only in loading
                        // mode. A supplied measurement is never refetched.
                        mRefresher.Refreshing = false;
                        if (Measurement == null)
                        {
                            LoadDataAsync();
                        }
                    };
                }

                mPatientInfoLayout = view.FindViewById<LinearLayout>(Resource.Id.measurementCategory_patient_info_layout);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }

            if (Measurement == null)
            {
                LoadDataAsync();
            }
            else
            {
                // The format gives day/month/year, a line break, then a 24-hour time followed by
                // the AM/PM designator.
                mMeasurementDate.Text = Measurement.Date.ToString("dd/MM/yyyy\nHH:mm tt");

                if (mPatientInfoLayout != null)
                {
                    mPatientInfoLayout.Visibility = ViewStates.Visible;

                    var patientName = view.FindViewById<TextView>(Resource.Id.patient_name);
                    patientName.Text = string.Format("{0} {1}", Measurement.Patient.FirstName, Measurement.Patient.LastName);

                    var patientBirthDate = view.FindViewById<TextView>(Resource.Id.patient_birth_date);
                    patientBirthDate.Text = string.Format("{0} {1}", GetString(Resource.String.profile_birthdate), Measurement.Patient.BirthDate.ToString("dd/MM/yyyy"));
                }
            }

            return view;
        }

        public override void OnResume()
        {
            Logger.Info("Enter");

            base.OnResume();

            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "MeasurementCategoryFragment");
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            Logger.Info("Enter");

            inflater.Inflate(Resource.Menu.MeasurementCategoryMenu, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
        {
            Logger.Info("Enter - Item id: {0}", new object[] { item.ItemId });

            // History opens a measurements list for this category and the current user, starting
            // from Constants.MeasurementsHistoryFromDate.
            if (item.ItemId == Resource.Id.nav_history)
            {
                var measurementsFragment = MeasurementsFragment.NewInstance(GetString(Resource.String.history), UserHelper.CurrentUser?.Id, MeasurementCategory, Constants.MeasurementsHistoryFromDate);
                ShowFragment(measurementsFragment, true, false);
                return true;
            }
            else if (item.ItemId == Resource.Id.nav_fullscreen)
            {
                // Both fullscreen items only show a message asking the user to rotate the device.
                ShowMessage(GetString(Resource.String.rotate_for_fullscreen));
                return true;
            }
            else if (item.ItemId == Resource.Id.nav_fullscreen_exit)
            {
                ShowMessage(GetString(Resource.String.rotate_for_fullscreen_exit));
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            Logger.Info("Enter");

            base.OnActivityResult(requestCode, resultCode, data);

            // Only an Ok result shows the saved toast. For every result, the start button,
            // disabled when a Bluetooth measurement was started, is re-enabled and the data is
            // reloaded.
            if (resultCode == (int)Android.App.Result.Ok)
            {
                ShowToast(GetString(Resource.String.measurement_save_completed), ToastLength.Short);
            }

            mStartMeasurementButton.Enabled = true;
            LoadDataAsync();
        }

        #region Actions

        private void StartMeasurementButton_Click(object sender, EventArgs e)
        {
            Logger.Info("Enter");

            // The category Code is looked up for a Bluetooth service. An empty result means no
            // supported device, and the button is disabled until OnActivityResult so a second
            // start cannot overlap.
            var service = BluetoothHelper.BluetoothServiceByMeasurementCategory(MeasurementCategory.Code);
            if (!string.IsNullOrEmpty(service))
            {
                mStartMeasurementButton.Enabled = false;
                var intent = new Android.Content.Intent(Activity, typeof(BluetoothMeasurementActivity));
                intent.PutExtra(EXTRA_MEASUREMENT_CATEGORY, MeasurementCategory.ToJson());
                StartActivityForResult(intent, REQUEST_START_MEASUREMENT);
            }
            else
            {
                ShowToast(GetString(Resource.String.ble_device_unsupported), ToastLength.Short);
            }
        }

        private void AddMeasurementButton_Click(object sender, EventArgs e)
        {
            Logger.Info("Enter");

            var intent = new Android.Content.Intent(Activity, typeof(ManualMeasurementActivity));
            intent.PutExtra(EXTRA_MEASUREMENT_CATEGORY, MeasurementCategory.ToJson());
            StartActivityForResult(intent, REQUEST_ADD_MEASUREMENT);
        }
        #endregion Actions

        #region Async

        /// <summary>
        /// Loads in two phases. The first phase fetches, merges and caches inside the error
        /// handling. The second phase updates the views afterwards, whether the data came from the
        /// server or from the offline fallback.
        /// </summary>
        private async Task LoadDataAsync()
        {
            Logger.Info("Enter");

            Measurement lastMeasurement = null;
            List<Measurement> measurements = new List<Measurement>();

            try
            {
                SetLoading(true);

                // CurrentWorkingGroup may be null, giving a null groupId argument.
                lastMeasurement = await Services.GetObjectAsync<Measurement>(Services.RemoveNullParamsFromGetApi("measurements/last-measurement?categoryId={0}&patientId={1}&groupId={2}", MeasurementCategory.Id, UserHelper.CurrentUser.Id, UserHelper.CurrentWorkingGroup?.Id));

                var offlineLastMeasurement = OfflineHelper.GetLastMeasurementByCategory(MeasurementCategory);
                if (offlineLastMeasurement != null)
                {
                    // The local measurement wins when the server has none or when it is newer.
                    // Server at 10:00 and local at 11:00 gives the local one.
                    if (lastMeasurement == null || offlineLastMeasurement.Date.CompareTo(lastMeasurement.Date) > 0)
                    {
                        lastMeasurement = offlineLastMeasurement;
                    }
                }

                if (lastMeasurement != null)
                {
                    // Values are shown in ascending GetOrder of their measurement type.
                    lastMeasurement.MeasurementValues.Sort((a, b) => a.MeasurementType.GetOrder().CompareTo(b.MeasurementType.GetOrder()));

                    var pagedList = new PagedList<Measurement>();

                    // Each pass requests page Number + 1 of the previous response and replaces
                    // pagedList with the new page. The loop ends when a response reports Last. The
                    // window runs six months back from the chosen last measurement, oldest first.
                    while (!pagedList.Last)
                    {
                        Logger.Info("Loading page {0}", pagedList.Number + 1);

                        var url = Services.RemoveNullParamsFromGetApi("measurements/by-dates?categoryId={0}&userId={1}&from={2}&to={3}&page={4}&userGroupId={5}&sort=date,asc",
                            MeasurementCategory.Id, UserHelper.CurrentUser.Id, Uri.EscapeDataString(lastMeasurement.Date.AddMonths(-6).ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), Uri.EscapeDataString(lastMeasurement.Date.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), pagedList.Number + 1, UserHelper.CurrentWorkingGroup?.Id);
                        pagedList = await Services.GetPagedListAsync<Measurement>(url);
                        measurements.AddRange(pagedList);
                    }

                    // Adds in this category's unsaved local measurements, then caches the merged
                    // list under a category-and-user key that the offline branch below reads back.
                    measurements = OfflineHelper.MergeMeasurementsByCategoryWithMeasurementsToSave(MeasurementCategory, measurements);

                    OfflineHelper.Save(string.Format("LAST_MEASUREMENTS_BY_CATEGORY_{0}_AND_USER_{1}", MeasurementCategory.Id, UserHelper.CurrentUser.Id), measurements);
                }

                if (lastMeasurement == null || measurements == null || measurements.Count == 0)
                {
                    ShowToast(GetString(Resource.String.no_data_available), ToastLength.Short);
                }
            }
            catch (System.Net.WebException webEx)
            {
                // Offline failures either open login, retry after a renewed login, or rebuild the
                // chart data from the cache written by an earlier successful load.
                if (!await NetworkHelper.IsOnline())
                {
                    if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
                    {
                        UIHelper.ShowLoginActivity(Activity, true);
                    }
                    else if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
                    {
                        // After a renewed login the load is retried recursively with no
                        // limit on attempts.
                        await LoadDataAsync();
                    }
                    else
                    {
                        UIHelper.ShowServicesUnavailable(this);

                        lastMeasurement = OfflineHelper.GetLastMeasurementByCategory(MeasurementCategory);
                        // The result falls back to an empty list when nothing was cached, so the
                        // steps below never see null.
                        measurements = OfflineHelper.Get<List<Measurement>>(string.Format("LAST_MEASUREMENTS_BY_CATEGORY_{0}_AND_USER_{1}", MeasurementCategory.Id, UserHelper.CurrentUser.Id)) ?? new List<Measurement>();
                        // The offline latest measurement, if any, is added if missing and the list
                        // is sorted by ascending date to match the server's sort order.
                        if (lastMeasurement != null && !measurements.Contains(lastMeasurement))
                        {
                            measurements.Add(lastMeasurement);
                        }
                        measurements.Sort((a, b) => a.Date.CompareTo(b.Date));
                    }
                }
                else
                {
                    ManageError(webEx);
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

            // Runs after the loading indicator is cleared. When no last measurement is known, the
            // views keep their previous content.
            try
            {
                if (lastMeasurement != null)
                {
                    if (mMeasurementDate != null)
                    {
                        mMeasurementDate.Text = lastMeasurement.Date.ToString("dd/MM/yyyy\nHH:mm tt");
                    }

                    mAdapter.MeasurementValues = lastMeasurement.MeasurementValues;
                    mAdapter.NotifyDataSetChanged();

                    if (mPlotView != null)
                    {
                        // The chart uses the full list, not just the latest values. Screen density
                        // is passed for sizing, and HandleTouch is passed as the point-tap
                        // callback.
                        mPlotView.Model = ChartHelper.CreateModel(measurements, Resources.DisplayMetrics.Density, HandleTouch);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        private void HandleTouch(DateTime dateTime, decimal value, MeasurementType measurementType)
        {
            // Shows the tapped point's date, the type's translated name, the value and its unit in
            // a message titled as measurement details.
            UIHelper.ShowMessage(Activity, string.Format("{0}\n\n{1}: {2} {3}", dateTime.ToString("dd MMM yyyy HH:mm tt"), measurementType.TranslatedName, value, measurementType.GetMeasurementUnit()), GetString(Resource.String.measurement_details));
        }
        #endregion Async

        #endregion Methods
    }
}
