/*
 * Lists the measurements of one fixed category taken in the year up to now, newest first, and lets
 * the user open one in the ECG screen or start a new live capture. LoadMeasurementsAsync is the
 * only loading path. It fetches the next server page into the shared mMeasurements list, puts
 * locally stored unsaved measurements at the front of the first page, and hands the list to the
 * adapter. Scrolling near the end asks for the next page, and swipe-to-refresh reloads from the
 * start. When the request fails while offline, the method sends the user to login, retries after a
 * renewed login, or shows only the stored unsaved measurements. When online, it offers to upload
 * unsaved measurements through SaveOfflineMeasurements, which reloads the list afterwards.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid.Activities;
using garderen.Droid.Adapters;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Network;

namespace garderen.Droid.Fragments
{
    public class ECGMeasurementsFragment : BaseFragment
    {
        #region Properties

        /// <summary>
        /// Base address for the paged request, read once in OnCreate from preferences with a
        /// built-in default.
        /// </summary>
        protected string mServerUrl;
        /// <summary>
        /// Null until the first load creates it, then kept for the fragment's life. Each load
        /// appends one page, Number is the page position used to build the next request, and Last
        /// stops further scroll loads.
        /// </summary>
        protected PagedList<Measurement> mMeasurements;
        protected RecyclerView mRecyclerViewMeasurements;
        protected MeasurementAdapter mAdapterMeasurements;
        protected Android.Support.V4.Widget.SwipeRefreshLayout mRefresher;
        protected Button mStartMeasurementButton;

        /// <summary>
        /// True while a load runs. The scroll handler checks it so a fast scroll does not request
        /// the same page twice.
        /// </summary>
        private bool mIsLoading;
        #endregion Properties

        #region Methods

        public static ECGMeasurementsFragment NewInstance()
        {
            Logger.Info("Enter");

            var fragment = new ECGMeasurementsFragment();

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            // The crash-report key is set in OnCreate, OnCreateView and OnResume, so reports name
            // this fragment whichever of these ran last.
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "ECGMeasurementsFragment");
            mServerUrl = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_SERVER_URL", "https://livecapture.example/live_capture/");
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            Logger.Info("Enter");

            base.OnSaveInstanceState(outState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "ECGMeasurementsFragment");

            var view = inflater.Inflate(Resource.Layout.ECGMeasurementsFragment, container, false);

            try
            {
                SetTitle(GetString(Resource.String.ecg_live_capture), 0);

                // The adapter is built once per fragment instance, so a recreated view reuses the
                // same adapter and list. On the first creation mMeasurements is still null, and
                // the adapter gets its list only when the first load assigns Measurements.
                if (mAdapterMeasurements == null)
                {
                    mAdapterMeasurements = new MeasurementAdapter(Activity, mMeasurements, SharedData.Ranges, false, false);
                    mAdapterMeasurements.ItemClick += delegate (object sender, int position)
                    {
                        var adapter = sender as MeasurementAdapter;                        
                        // The position is checked against the adapter's current list, because a
                        // reload can replace or shorten that list after the row was bound.
                        if (position < adapter.Measurements.Count)
                        {
                            var intent = new Android.Content.Intent(Context, typeof(EcgActivity));
                            intent.PutExtra("INTENT_ECG_MEASUREMENT_ID_KEY", adapter.Measurements[position].Id);
                            StartActivity(intent);
                        }
                    };
                }

                mRecyclerViewMeasurements = view.FindViewById<RecyclerView>(Resource.Id.ecg_measurements);
                mRecyclerViewMeasurements.SetAdapter(mAdapterMeasurements);
                var layoutManager = new LinearLayoutManager(Activity);
                mRecyclerViewMeasurements.SetLayoutManager(layoutManager);
                var recyclerViewOnScrollListener = new RecyclerViewOnScrollListener(layoutManager);
                recyclerViewOnScrollListener.LoadMoreEvent += delegate
                {
                    Logger.Info("LoadMoreEvent");

                    // Skips the request while a load is running or after the final page has been
                    // reached.
                    if (!mIsLoading && !mMeasurements.Last)
                    {
                        LoadMeasurementsAsync(false);
                    }
                };
                mRecyclerViewMeasurements.AddOnScrollListener(recyclerViewOnScrollListener);

                mRefresher = view.FindViewById<Android.Support.V4.Widget.SwipeRefreshLayout>(Resource.Id.ecg_refresher);
                mRefresher.Refresh += delegate
                {
                    // The pull spinner is stopped at once. The reload with clear set to true drops
                    // the old pages before fetching again.
                    mRefresher.Refreshing = false;
                    LoadMeasurementsAsync(true);
                };

                mStartMeasurementButton = view.FindViewById<Button>(Resource.Id.ecg_startMeasurement);
                mStartMeasurementButton.Click += delegate (object sender, System.EventArgs e)
                {
                    UIHelper.ShowEcgRealTimeActivity(Context);
                };
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }

            // The request URL needs the current user's Id, so nothing is loaded without a user.
            // Going back is posted to the main looper so it runs after OnCreateView has returned,
            // and Activity?. covers a fragment that is detached by then.
            if (UserHelper.CurrentUser != null)
            {
                LoadMeasurementsAsync(true);
            }
            else
            {
                Logger.Warn("User not logged in, going back");
                new Handler(Looper.MainLooper).Post(() => { Activity?.OnBackPressed(); });
            }

            return view;
        }

        public override void OnResume()
        {
            Logger.Info("Enter");

            base.OnResume();

            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "ECGMeasurementsFragment");
        }

        #region Async

        /// <summary>
        /// When clear is true, the kept pages are dropped before the next request. When it is
        /// false, the next page is appended to what is already loaded.
        /// </summary>
        private async Task LoadMeasurementsAsync(bool clear)
        {
            Logger.Info("Enter");

            try
            {
                SetLoading(true);

                mIsLoading = true;
                // One timestamp feeds both ends of the window: from one year before now to now.
                // Both are formatted with milliseconds and offset and then escaped for the query
                // string.
                var now = DateTime.Now;
                if (mMeasurements == null)
                {
                    mMeasurements = new PagedList<Measurement>();
                }
                else if (clear)
                {
                    // The requested page is mMeasurements.Number + 1, so the value Number holds
                    // after ClearAll decides which page the refresh fetches.
                    mMeasurements.ClearAll();
                }

                // A one-element category list holding the fixed id is passed with the request
                // alongside the URL.
                var categories = new List<DomainBase>();
                categories.Add(new DomainBase { Id = "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890" });

                // CurrentWorkingGroup may be null, giving a null userGroupId argument. The page
                // parameter is one past the list's current Number: a list whose Number is 0 asks
                // for page 1.
                var url = Services.RemoveNullParamsFromGetApi("measurements/by-categories-and-user?userId={0}&from={1}&to={2}&page={3}&userGroupId={4}&sort=date,desc", UserHelper.CurrentUser.Id, Uri.EscapeDataString(now.AddYears(-1).ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), Uri.EscapeDataString(now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffK")), mMeasurements.Number + 1, UserHelper.CurrentWorkingGroup?.Id);
                var pagedList = await Services.GetPagedListAsync<Measurement>(url, categories, mServerUrl);

                foreach (var item in pagedList)
                {
                    mMeasurements.Add(item);
                }

                // Copies the response's paging state (Number, Last) onto the accumulated list, so
                // the next scroll continues from this page.
                mMeasurements.SetPaging(pagedList);

                // Unsaved local measurements are added only when Number is 0 after SetPaging, so
                // loading later pages does not add them again.
                if (mMeasurements.Number == 0)
                {
                    MeasurementCategory category = new MeasurementCategory { Id = "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890" };
                    var measurementsOffline = OfflineHelper.GetMeasurementsToSaveByCategory(category);
                    if (measurementsOffline != null && measurementsOffline.Count > 0)
                    {
                        foreach (var item in measurementsOffline)
                        {
                            // Inserting each item at index 0 reverses their stored order at the
                            // front: stored A, B, C end up as C, B, A before the server items.
                            mMeasurements.Insert(0, item);
                        }
                    }
                }

                // The adapter is given the same list instance this fragment keeps appending to.
                mAdapterMeasurements.Measurements = mMeasurements;
                mAdapterMeasurements.NotifyDataSetChanged();

                if (mMeasurements == null || mMeasurements.Count == 0)
                {
                    ShowToast(GetString(Resource.String.no_data_available), ToastLength.Short);
                }

                // The upload prompt is offered only after a successful load and only when the
                // device reports being online.
                if (await NetworkHelper.IsOnline())
                {
                    CheckOfflineMeasurements();
                }
            }
            catch (System.Net.WebException webEx)
            {
                // A web error while online goes to ManageError. The offline branch decides between
                // login, retry and showing local data from the last reported network state.
                if (!await NetworkHelper.IsOnline())
                {
                    if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
                    {
                        UIHelper.ShowLoginActivity(Activity, true);
                        // Returning from inside the catch still runs the finally block, so the
                        // loading indicator and mIsLoading are reset.
                        return;
                    }

                    if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
                    {
                        // After a renewed login the load is retried recursively with no
                        // limit on attempts.
                        await LoadMeasurementsAsync(true);
                        return;
                    }

                    Logger.Warn("Show offline measurements");
                    UIHelper.ShowServicesUnavailable(this);

                    MeasurementCategory category = new MeasurementCategory { Id = "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890" };
                    var measurementsOffline = OfflineHelper.GetMeasurementsToSaveByCategory(category);
                    if (measurementsOffline != null && measurementsOffline.Count > 0)
                    {
                        // In this branch only unsaved local measurements are added. Setting Last
                        // to true stops scroll loads until the next reload.
                        mMeasurements.AddRange(measurementsOffline);
                    }
                    mMeasurements.Last = true;

                    SortMeasurements(mMeasurements);

                    mAdapterMeasurements.Measurements = mMeasurements;
                    mAdapterMeasurements.NotifyDataSetChanged();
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
                // Runs on every exit, including the early returns above, so a failed load never
                // leaves mIsLoading stuck at true.
                SetLoading(false);
                mIsLoading = false;
            }
        }

        protected void SortMeasurements(List<Measurement> measurements)
        {
            // Comparing b to a sorts by date descending: a measurement from yesterday comes before
            // one from last week.
            measurements.Sort((a, b) => DateTime.Compare(b.Date, a.Date));
        }

        /// <summary>
        /// Returns true when unsaved measurements of the fixed category exist and the upload
        /// question was shown, and false otherwise.
        /// </summary>
        protected bool CheckOfflineMeasurements()
        {
            Logger.Info("Enter");

            MeasurementCategory category = new MeasurementCategory { Id = "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890" };
            var measurementsOffline = OfflineHelper.GetMeasurementsToSaveByCategory(category);
            if (measurementsOffline != null && measurementsOffline.Count > 0)
            {
                // The async handler passed last runs the upload when the question's callback
                // fires. The upload reloads the list itself.
                UIHelper.ShowQuestion(Activity, GetString(Resource.String.measurements_to_save_question), null,
                        async (sender, e) =>
                        {
                            await SaveOfflineMeasurements();
                        });
                return true;
            }

            return false;
        }

        protected async Task SaveOfflineMeasurements()
        {
            Logger.Info("Enter");

            try
            {
                SetLoading(true);

                // Reads the whole stored list for the current user, which can hold other
                // categories. Walking it from the end lets RemoveAt(i) drop an item without
                // shifting the ones still to visit.
                var offlineMeasurements = OfflineHelper.Get<List<Measurement>>(string.Format("MEASUREMENTS_TO_SAVE_BY_USER_{0}", UserHelper.CurrentUser.Id));
                for (int i = offlineMeasurements.Count - 1; i >= 0; i--)
                {
                    if (offlineMeasurements[i].MeasurementCategory.Id == "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890")
                    {
                        try
                        {
                            // Only the Saved state removes the item. Any other returned state
                            // keeps it stored for a later attempt.
                            var saveStatus = await offlineMeasurements[i].Save();
                            if (saveStatus == MeasurementSaveStates.Saved)
                            {
                                Logger.Info("Measurement {0} saved", offlineMeasurements[i].Id);
                                offlineMeasurements.RemoveAt(i);
                            }
                        }
                        catch (System.Net.WebException webEx)
                        {
                            var responseWeb = webEx.Response as System.Net.HttpWebResponse;
                            // A 406 response is taken to mean the server already holds this
                            // measurement, so it is removed. Other web errors keep the item and
                            // the loop continues.
                            if (responseWeb != null && responseWeb.StatusCode == System.Net.HttpStatusCode.NotAcceptable)
                            {
                                Logger.Warn("ECG already saved!");
                                offlineMeasurements.RemoveAt(i);
                            }
                        }
                    }
                }
                // Writes back whatever was not uploaded, including every other category, under the
                // same per-user key. An exception other than a WebException skips this write,
                // leaving the stored list unchanged.
                OfflineHelper.Save(string.Format("MEASUREMENTS_TO_SAVE_BY_USER_{0}", UserHelper.CurrentUser.Id), offlineMeasurements);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
            finally
            {
                SetLoading(false);
            }

            // Reloads from page one after the finally block, whether or not any upload succeeded.
            LoadMeasurementsAsync(true);
        }

        #endregion Async

        #endregion Methods
    }
}
