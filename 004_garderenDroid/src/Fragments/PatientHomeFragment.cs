/*
 * Patient home screen that shows the latest measurement of each visible category, the user's name
 * and photo, and buttons to the category grid and the history. LoadMeasurementsAsync asks the
 * server for one last measurement per visible category and merges in the measurements queued
 * offline. It sorts the list newest first, gives it to the adapter and, when online, offers to
 * upload the queued measurements. A WebException while offline sends the user to login, retries
 * the load, or shows the cached last measurements. The options menu switches working group or
 * patient, and can add the patient to the new group with a PUT before reloading. Queued
 * measurements are saved from the last to the first, and the list is reloaded afterwards.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Collections.Generic;

using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Support.V4.Widget;
using Android.Runtime;
using Android.Net;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;

using Java.IO;

using Bindings.CrashlyticsKit;
using Com.Bumptech.Glide;
using Com.Bumptech.Glide.Request.Target;
using Com.Bumptech.Glide.Request;
using Com.Bumptech.Glide.Request.Animation;
using Com.Bumptech.Glide.Load.Resource.Drawable;
using Com.Bumptech.Glide.Load.Engine;

using garderen.Domain;
using garderen.Helpers;
using garderen.Network;
using garderen.Droid.Helpers;
using garderen.Droid.Adapters;
using garderen.Droid.Activities;

namespace garderen.Droid.Fragments
{
    /// <summary>
    /// The pre-draw listener lets the stored profile photo be set just before the image view is
    /// first drawn.
    /// </summary>
    public class PatientHomeFragment : BaseFragment, ViewTreeObserver.IOnPreDrawListener
    {
        /// <summary>
        /// This request code is passed to RequestPermissions and checked again in
        /// OnRequestPermissionsResult.
        /// </summary>
        public const int REQUEST_READ_IMAGE = 0;

        protected string mServerUrl;
        protected RecyclerView mRecyclerView;
        protected MeasurementAdapter mAdapter;
        protected List<Measurement> mMeasurements;
        protected ImageButton mMeasurementCategoriesButton;
        protected ImageButton mHistoryButton;
        protected SwipeRefreshLayout mRefresher;
        protected TextView mUserInfo;
        protected ImageView mUserImage;
        /// <summary>
        /// Holds the image URI as a string while the storage permission request is open, so it can
        /// be parsed back once the permission is granted.
        /// </summary>
        protected string mProfileImagePath;

        public static PatientHomeFragment NewInstance()
        {
            Logger.Info("Enter");

            var fragment = new PatientHomeFragment();
            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            Crashlytics.SetString("fragment", "HomeFragment");

            // The server URL is read once when the fragment is created, with a built-in default,
            // and is used for every last-measurement request.
            mServerUrl = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_SERVER_URL", 
                "https://server.example/live_capture/");
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            Crashlytics.SetString("fragment", "HomeFragment");

            View view = inflater.Inflate(Resource.Layout.PatientHomeFragment, container, false);

            try
            {
                // This makes the framework call OnCreateOptionsMenu and OnPrepareOptionsMenu for
                // this fragment.
                HasOptionsMenu = true;

                SetTitle(GetString(Resource.String.app_name));

                if (mAdapter == null)
                {
                    Logger.Debug("mAdapter is null, creating...");

                    // On the first creation the measurements have not been loaded yet.
                    // LoadMeasurementsAsync later replaces the adapter's list.
                    mAdapter = new MeasurementAdapter(Activity, mMeasurements, SharedData.Ranges, true, false);

                    Logger.Debug("mAdapter created");

                    // The handler is attached only when the adapter is created, so a kept adapter
                    // does not collect duplicate handlers.
                    mAdapter.ItemClick += MAdapter_ItemClick;
                }

                mRecyclerView = view.FindViewById<RecyclerView>(Resource.Id.home_recyclerView);
                mRecyclerView.SetAdapter(mAdapter);
                mRecyclerView.SetLayoutManager(new LinearLayoutManager(Activity));

                mMeasurementCategoriesButton = view.FindViewById<ImageButton>(Resource.Id.home_measurementCategories);
                mMeasurementCategoriesButton.Click += MeasurementCategoriesButton_Click;

                mHistoryButton = view.FindViewById<ImageButton>(Resource.Id.home_history);
                mHistoryButton.Click += HistoryButton_Click;

                mRefresher = view.FindViewById<SwipeRefreshLayout>(Resource.Id.home_refresher);
                mRefresher.Refresh += (object sender, EventArgs e) =>
                {
                    // The swipe spinner is hidden at once, because the load shows its own
                    // indicator through SetLoading.
                    mRefresher.Refreshing = false;
                    // The task is not awaited, so the handler returns straight away. Errors are
                    // handled inside LoadMeasurementsAsync.
                    LoadMeasurementsAsync();
                };

                mUserInfo = view.FindViewById<TextView>(Resource.Id.home_userinfo);
                mUserInfo.Text = string.Format("{0} {1}", UserHelper.CurrentUser.FirstName, UserHelper.CurrentUser.LastName);

                mUserImage = view.FindViewById<ImageView>(Resource.Id.home_userimage);
                // OnPreDraw removes this listener after it first runs, so it fires once for each
                // created view.
                mUserImage.ViewTreeObserver.AddOnPreDrawListener(this);
                mUserImage.Click += (object sender, EventArgs e) =>
                {
                    StartActivity(new Intent(Activity, typeof(ProfileActivity)));
                };
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }

            // This sits outside the try block, so the load starts even if wiring up the views
            // threw.
            LoadMeasurementsAsync();

            return view;
        }

        void MAdapter_ItemClick(object sender, int position)
        {
            MeasurementAdapter adapter = sender as MeasurementAdapter;
            // The adapter's list can be replaced by a reload, so the position is checked against
            // the list the adapter holds now.
            if (position < adapter.Measurements.Count)
            {
                Measurement item = adapter.Measurements[position];
                MeasurementCategory category = item.MeasurementCategory;

                // ECG measurements open EcgActivity, which gets only the measurement id.
                if (category.Id == "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890")
                {
                    Intent intent = new Intent(Context, typeof(EcgActivity));
                    intent.PutExtra("INTENT_ECG_MEASUREMENT_ID_KEY", adapter.Measurements[position].Id);
                    StartActivity(intent);
                    return;
                }
                else if (category.Id == "da2d2125-6139-420f-bf94-bd5bcc538aa6")
                {
                    // This category opens nothing in the app; it only shows a message.
                    UIHelper.ShowMessage(Context, GetString(Resource.String.data_available_on_web_platform));
                    return;
                }
                else if (category.Id == "ccdc69a4-37b6-4276-905c-c752ab476027")
                {
                    // With medical reports attached, the whole measurement is passed to the
                    // download activity as JSON. Without them, the tap does nothing.
                    if (item.HasMedicalReports)
                    {
                        Intent intent = new Intent(Context, typeof(DownloadMedicalReportActivity));
                        intent.PutExtra("EXTRA_MEASUREMENT", JsonHelper.ToJson(item));
                        StartActivity(intent);
                        return;
                    }

                    return;
                }


                // Any other category opens the screen for that category.
                ShowFragment(MeasurementCategoryFragment.NewInstance(category), true, false);
            }
        }

        public override void OnResume()
        {
            Logger.Info("Enter");

            base.OnResume();

            Crashlytics.SetString("fragment", "HomeFragment");

            // The stored photo is applied again on resume, so a change made in ProfileActivity
            // shows up on return.
            if (!string.IsNullOrEmpty(UserPreferences.Instance.ImageAsString))
            {
                mUserImage.SetImageBitmap(PhotoHelper.StringToBitmap(UserPreferences.Instance.ImageAsString));
            }
        }

        /// <summary>
        /// Returning true lets the pending draw go ahead, and removing the listener keeps the photo
        /// decode from running on every frame.
        /// </summary>
        public bool OnPreDraw()
        {
            Logger.Info("Enter");

            if (!string.IsNullOrEmpty(UserPreferences.Instance.ImageAsString))
            {
                mUserImage.SetImageBitmap(PhotoHelper.StringToBitmap(UserPreferences.Instance.ImageAsString));
            }

            mUserImage.ViewTreeObserver.RemoveOnPreDrawListener(this);
            return true;
        }

        #region File Picker

        /// <summary>
        /// Below API 23 (M) no runtime permission is asked for. From M on, the image is shown only
        /// if read access is already granted; otherwise the URI is saved and the permission is
        /// requested.
        /// </summary>
        private void TryShowUserProfileImage(Android.Net.Uri contentUri)
        {
            Logger.Info("Enter");

            try
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    ShowUserProfileImage(contentUri);
                }
                else
                {
                    if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted)
                    {
                        ShowUserProfileImage(contentUri);
                    }
                    else
                    {
                        mProfileImagePath = contentUri.ToString();
                        RequestPermissions(new String[] { Android.Manifest.Permission.ReadExternalStorage }, REQUEST_READ_IMAGE);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        private void ShowUserProfileImage(Android.Net.Uri contentUri)
        {
            Logger.Info("Enter");

            // Measured sizes are 0 before the view's first layout pass. In that case nothing is
            // loaded. Otherwise the sizes are used as Glide's override, so the decoded image
            // matches the view.
            int targetWidth = mUserImage.MeasuredWidth;
            int targetHeight = mUserImage.MeasuredHeight;

            if (targetWidth == 0 || targetHeight == 0)
            {
                return;
            }

            string profileImageUriString = contentUri.ToString();

            if (profileImageUriString.StartsWith("file://", StringComparison.CurrentCultureIgnoreCase))
            {
                profileImageUriString = profileImageUriString.Replace("file://", "");
            }

            if (profileImageUriString.StartsWith("content:", StringComparison.CurrentCultureIgnoreCase))
            {
                Glide.With(this)
                    .Load(profileImageUriString)
                    .CenterCrop()
                    .Override(targetWidth, targetHeight)
                    .Into(mUserImage);
            }
            else
            {
                File f = new File(profileImageUriString);

                Glide.With(this)
                    .Load(f)
                    .CenterCrop()
                    .Override(targetWidth, targetHeight)
                    .Into(mUserImage);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Logger.Info("Enter");

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // A single denied result ends the handling. An empty results array passes this loop
            // and goes on.
            foreach (Permission permission in grantResults)
            {
                if (permission == Permission.Denied)
                {
                    return;
                }
            }

            if (requestCode == REQUEST_READ_IMAGE)
            {
                ShowUserProfileImage(Android.Net.Uri.Parse(mProfileImagePath));
            }
        }

        #endregion

        #region Menu Events

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            Logger.Info("Enter");

            inflater.Inflate(Resource.Menu.PatientHomeMenu, menu);

            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnPrepareOptionsMenu(IMenu menu)
        {
            base.OnPrepareOptionsMenu(menu);

            // Change group appears only for a doctor who has more than one group. Change patient
            // appears whenever a doctor is set.
            menu.FindItem(Resource.Id.nav_change_group).SetVisible(UserHelper.CurrentDoctor != null && UserHelper.CurrentDoctor.UserGroups.Count > 1);
            menu.FindItem(Resource.Id.nav_change_patient).SetVisible(UserHelper.CurrentDoctor != null);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.Info("Enter");

            if (item.ItemId == Resource.Id.nav_change_group)
            {
                UserHelper.SelectWorkingGroup(Activity, () =>
                {
                    // If the patient is not in the chosen group, the user is asked. Yes adds the
                    // patient through a PUT and reloads; no goes back to patient selection. If the
                    // patient is already a member, the list just reloads.
                    if (!UserHelper.CurrentUser.UserGroups.Contains(UserHelper.CurrentWorkingGroup))
                    {
                        UIHelper.ShowQuestion(Activity, 
                            string.Format(GetString(Resource.String.patient_not_in_working_group), 
                                UserHelper.CurrentWorkingGroup.Name),
                            GetString(Resource.String.attention),
                            async (s, e) =>
                            {
                                try
                                {
                                    var updatedPatient = await UpdatePatientGroupAsync(UserHelper.CurrentUser, UserHelper.CurrentWorkingGroup);
                                    // The user object returned by the server replaces the current
                                    // one.
                                    UserHelper.CurrentUser = updatedPatient;
                                    LoadMeasurementsAsync();
                                }
                                catch (Exception ex)
                                {
                                    UserHelper.CurrentUser.UserGroups.Remove(UserHelper.CurrentWorkingGroup);
                                    ManageError(ex);
                                }
                            }, (s1, e1) =>
                            {
                                ShowPatientActivity();
                            }, GetString(Resource.String.yes), GetString(Resource.String.no));
                    }
                    else
                    {
                        LoadMeasurementsAsync();
                    }
                });

                return true;
            }
            else if (item.ItemId == Resource.Id.nav_change_patient)
            {
                ShowPatientActivity();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        private async Task<User> UpdatePatientGroupAsync(User patient, UserGroup userGroup)
        {
            Logger.Info("Group name: {0}", userGroup.Name);

            // This changes the patient object in place before the PUT. If the request fails, the
            // caller takes the group out again.
            patient.UserGroups.Add(userGroup);

            // The patient, with the group already added, is sent to the "patients" endpoint, and
            // the server's reply is returned.
            return await Services.PutObjectAsync<User>("patients", patient);
        }

        private void ShowPatientActivity()
        {
            Logger.Info("Enter");

            Intent intent = new Intent(Activity, typeof(HomeActivity));
            // ClearTop together with FinishAffinity on the current activity leaves HomeActivity in
            // charge of choosing a patient again.
            intent.AddFlags(ActivityFlags.ClearTop);
            StartActivity(intent);
            // The null-conditional covers the case where the fragment is no longer attached to an
            // activity.
            Activity?.FinishAffinity();
        }

        #endregion

        #region Data

        private void MeasurementCategoriesButton_Click(object sender, EventArgs e)
        {
            Logger.Info("Enter");

            ShowFragment(MeasurementCategoriesFragment.NewInstance());
        }

        private void HistoryButton_Click(object sender, EventArgs e)
        {
            Logger.Info("Enter");

            // History starts from a fixed date constant. With no current user, the id passed is
            // null.
            MeasurementsFragment fragment = MeasurementsFragment.NewInstance(GetString(Resource.String.history),
                UserHelper.CurrentUser?.Id, Constants.MeasurementsHistoryFromDate);
            ShowFragment(fragment);
        }

        public async Task LoadMeasurementsAsync()
        {
            Logger.Info("Enter");

            try
            {
                SetLoading(true);

                // A new list is built and only handed to the adapter once it is complete, so the
                // adapter never shows a half-filled list.
                mMeasurements = new List<Measurement>();
                foreach (MeasurementCategory category in SharedData.MeasurementCategories)
                {
                    // One awaited request is made per visible category, one after another. For
                    // example, four visible categories mean four requests in sequence.
                    if (UserPreferences.Instance.IsMeasurementCategoryVisible(category))
                    {
                        // The working-group id is null when no group is chosen, and it is passed
                        // to the helper unchanged.
                        string lastMeasurementPath = Services.RemoveNullParamsFromGetApi(
                            "measurements/last-measurement?categoryId={0}&patientId={1}&groupId={2}",
                            category.Id, UserHelper.CurrentUser.Id, UserHelper.CurrentWorkingGroup?.Id);

                        // A category with no last measurement returns null and is left out of the
                        // list.
                        Measurement tempMeasurement = await Services.GetObjectAsync<Measurement>(lastMeasurementPath, mServerUrl);

                        if (tempMeasurement != null)
                        {
                            // Each measurement sorts its own values before it is shown.
                            tempMeasurement.SortValuesByMeasurementType();
    
                            mMeasurements.Add(tempMeasurement);
                        }
                    }
                }

                // The measurements still waiting to be uploaded are given to OfflineHelper
                // together with the fetched list, before sorting.
                OfflineHelper.UpdateLastMeasurementsWithMeasurementsToSave(mMeasurements);
                SortMeasurements(mMeasurements);

                mAdapter.Measurements = mMeasurements;
                mAdapter.NotifyDataSetChanged();

                if (mMeasurements == null || mMeasurements.Count == 0)
                {
                    ShowToast(GetString(Resource.String.no_data_available));
                }

                // The upload offer comes only after the list is on screen, and only when the
                // device is online.
                bool isOnline = await NetworkHelper.IsOnline();
                if (isOnline)
                {
                    CheckOfflineMeasurements();
                }
            }
            catch (WebException webEx)
            {
                // A WebException while online goes to ManageError. The login and offline handling
                // below runs only when the device is offline.
                bool isOnline = await NetworkHelper.IsOnline();
                if (!isOnline)
                {
                    // A needed login sends the user back to login. A renewed login retries the
                    // whole load, and that retry repeats for as long as the retried load keeps
                    // failing with a WebException while the state stays LoginRenewed.
                    if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
                    {
                        UIHelper.ShowLoginActivity(Activity, true);
                    }
                    else if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
                    {
                        await LoadMeasurementsAsync();
                    }
                    else
                    {
                        Logger.Warn("Show offline measurements");
                        UIHelper.ShowServicesUnavailable(this);

                        // The cache key is per user. For example, user id 42 reads
                        // "LAST_MEASUREMENTS_BY_USER_42".
                        mMeasurements = OfflineHelper.Get<List<Measurement>>(string.Format("LAST_MEASUREMENTS_BY_USER_{0}", 
                            UserHelper.CurrentUser.Id));
                        SortMeasurements(mMeasurements);

                        mAdapter.Measurements = mMeasurements;
                        mAdapter.NotifyDataSetChanged();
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
                // The loading indicator is cleared on every path, including after the nested
                // retry.
                SetLoading(false);
            }
        }

        protected void SortMeasurements(List<Measurement> measurements)
        {
            // Comparing b with a puts a later Date before an earlier one, so the newest
            // measurement comes first.
            measurements.Sort((a, b) => { return DateTime.Compare(b.Date, a.Date); });
        }

        #endregion

        #region Offline Data

        /// <summary>
        /// Returns true when queued measurements exist and the upload question was shown. Only the
        /// positive answer starts the upload.
        /// </summary>
        protected bool CheckOfflineMeasurements()
        {
            Logger.Info("Enter");

            // Queued measurements are kept per user under a "MEASUREMENTS_TO_SAVE_BY_USER_" key
            // followed by the user id.
            List<Measurement> offlineMeasurements = OfflineHelper.Get<List<Measurement>>(
                string.Format("MEASUREMENTS_TO_SAVE_BY_USER_{0}", UserHelper.CurrentUser.Id));
            if (offlineMeasurements != null && offlineMeasurements.Count > 0)
            {
                UIHelper.ShowQuestion(Activity, GetString(Resource.String.measurements_to_save_question), null,
                    positiveHandler: async (sender, e) =>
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

                List<Measurement> offlineMeasurements = OfflineHelper.Get<List<Measurement>>(
                    string.Format("MEASUREMENTS_TO_SAVE_BY_USER_{0}", UserHelper.CurrentUser.Id));

                // Walking backwards lets RemoveAt drop an item without moving the ones not yet
                // visited. For example, with three items, removing index 2 leaves indices 1 and 0
                // where they were.
                for (int index = (offlineMeasurements.Count - 1); index >= 0; index--)
                {
                    try
                    {
                        MeasurementSaveStates saveStates = await offlineMeasurements[index].Save();

                        // Any save state other than Saved keeps the measurement queued.
                        if (saveStates == MeasurementSaveStates.Saved)
                        {
                            Logger.Info("Measurement {0} saved", offlineMeasurements[index].Id);
                            offlineMeasurements.RemoveAt(index);
                        }
                    }
                    catch (WebException e)
                    {
                        HttpWebResponse httpResponse = (e.Response as HttpWebResponse);
                        // A 406 Not Acceptable reply counts as already stored, so the item is
                        // dropped. Other web errors keep it queued.
                        if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.NotAcceptable)
                        {
                            Logger.Warn("ECG already saved!");
                            offlineMeasurements.RemoveAt(index);
                        }
                    }
                }

                // The remaining items are written back under the same key, so they are offered
                // again on a later load.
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

            // This runs outside the try block, so the list reloads even after a failed upload.
            LoadMeasurementsAsync();
        }
        #endregion
    }
}
