/*
 * Searches for patients by the first name, last name and tax code passed in the intent, lets the
 * user pick one, and opens the patient main screen for that patient. Results arrive page by page:
 * OnCreate loads the first page, and a scroll listener asks for the next one when no load is
 * running and the last page has not been reached. Picking a patient may first offer to store the
 * searched tax code on them. If the patient is not in the current working group, it then offers to
 * add them to it. Each change is sent as a PUT to the patients endpoint. The register button
 * passes the same search values on to PatientCheckInActivity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using Android.Support.V7.Widget;

using garderen.Domain;
using garderen.Droid.Adapters;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Network;

namespace garderen.Droid.Activities
{
    [Activity(Label = "PatientSelectionActivity")]
    public class PatientSelectionActivity : BaseActivity
    {
        /// <summary>
        /// These keys are read from the incoming intent and reused unchanged by the register button
        /// for PatientCheckInActivity.
        /// </summary>
        public const string EXTRA_FIRST_NAME = "EXTRA_FIRST_NAME";
        public const string EXTRA_LAST_NAME = "EXTRA_LAST_NAME";
        public const string EXTRA_TAX_CODE = "EXTRA_TAX_CODE";

        protected TextView mInfoTextView;
        protected Button mRegisterButton;
        private RecyclerView mRecyclerView;
        private PatientAdapter mPatientAdapter;

        private PagedList<User> mPatients;
        private string mFirstName;
        private string mLastName;
        private string mTaxCode;
        /// <summary>
        /// True while SearchPatientsAsync runs; it keeps scroll events from starting a second page
        /// load at the same time.
        /// </summary>
        private bool mIsLoading;

        /// <summary>
        /// States that SetLayout applies after each search.
        /// </summary>
        protected enum Layouts
        {
            PatientsFound,
            PatientNotFound
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            // Tags crash reports with this screen before anything below can fail.
            Bindings.CrashlyticsKit.Crashlytics.SetString("activity", "PatientSelectionActivity");
            SetContentView(Resource.Layout.PatientSelectionActivity);

            try
            {
                // Called after SetContentView because it looks up the toolbar and progress views;
                // the Back style makes the home icon act as back.
                Initialize(GetString(Resource.String.patient_selection), HomeButtonStyles.Back);

                mInfoTextView = FindViewById<TextView>(Resource.Id.info_textview);
                mRecyclerView = FindViewById<RecyclerView>(Resource.Id.recyclerView);

                mFirstName = Intent.GetStringExtra(EXTRA_FIRST_NAME);
                mLastName = Intent.GetStringExtra(EXTRA_LAST_NAME);
                mTaxCode = Intent.GetStringExtra(EXTRA_TAX_CODE);

                LinearLayoutManager llm = new LinearLayoutManager(this);
                mRecyclerView.AddItemDecoration(new DividerItemDecoration(this, llm.Orientation));
                mRecyclerView.SetItemAnimator(new DefaultItemAnimator());

                if (mPatientAdapter == null)
                {
                    // mPatients is still null at this point, so the adapter starts without a list;
                    // SearchPatientsAsync later assigns adapter.Patients.
                    mPatientAdapter = new PatientAdapter(this, mPatients, true);
                    mPatientAdapter.ItemClick += MPatientAdapter_ItemClick;
                }

                mRecyclerView.SetAdapter(mPatientAdapter);
                mRecyclerView.SetLayoutManager(llm);

                RecyclerViewOnScrollListener onScrollListener = new RecyclerViewOnScrollListener(llm);
                onScrollListener.LoadMoreEvent += (object sender, EventArgs e) =>
                {
                    // Ignores the event while a load is running or once the last page has been
                    // loaded.
                    if (!mIsLoading && !mPatients.Last)
                    {
                        Logger.Info("LoadMoreEvent");
                        // Passing clear as false keeps the loaded rows and appends the next page.
                        SearchPatientsAsync(false);
                    }
                };
                mRecyclerView.AddOnScrollListener(onScrollListener);

                mRegisterButton = FindViewById<Button>(Resource.Id.patient_register);
                mRegisterButton.Click += (object sender, EventArgs e) =>
                {
                    Intent intent = new Intent(this, typeof(PatientCheckInActivity));
                    intent.PutExtra(EXTRA_TAX_CODE, mTaxCode);
                    intent.PutExtra(EXTRA_FIRST_NAME, mFirstName);
                    intent.PutExtra(EXTRA_LAST_NAME, mLastName);
                    StartActivity(intent);
                };

                // Not awaited, so OnCreate returns while the first page loads; SearchPatientsAsync
                // handles its own errors.
                SearchPatientsAsync();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// async void because it is an event handler; the try covers the awaited steps. A position
        /// at or past the patient count is ignored.
        /// </summary>
        private async void MPatientAdapter_ItemClick(object sender, int position)
        {
            try
            {
                PatientAdapter adapter = sender as PatientAdapter;

                if (position < adapter.Patients.Count)
                {
                    User patient = adapter.Patients[position];

                    // May replace patient with the copy the server returns.
                    patient = await UpdatePatientTaxCodeAsync(patient);

                    // A patient outside the current working group needs confirmation. Yes adds the
                    // group and opens the main screen with the updated user. The other answer has
                    // no handler, so nothing happens.
                    if (!patient.UserGroups.Contains(UserHelper.CurrentWorkingGroup))
                    {
                        UIHelper.ShowQuestion(this, string.Format(GetString(Resource.String.patient_not_in_working_group), UserHelper.CurrentWorkingGroup.Name),
                                                    GetString(Resource.String.attention),
                                                    async (s, e) =>
                                                    {
                                                        // This callback runs outside the enclosing try, so it
                                                        // handles its own errors.
                                                        try
                                                        {
                                                            User user = await UpdatePatientGroupAsync(patient, UserHelper.CurrentWorkingGroup);

                                                            StartMainActivity(user);
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            // Takes out the group that UpdatePatientGroupAsync
                                                            // added in memory, so the patient object no longer
                                                            // lists it.
                                                            patient.UserGroups.Remove(UserHelper.CurrentWorkingGroup);
                                                            ManageError(ex);
                                                        }
                                                    },
                                                    null,
                                                    GetString(Resource.String.yes),
                                                    GetString(Resource.String.no));
                    }
                    else
                    {
                        StartMainActivity(patient);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Asks only when a tax code was searched and the patient has none. For example, with a
        /// searched code and an empty patient code, a Positive answer sets the code, sends the PUT
        /// and returns the server's copy. Any other answer returns the patient unchanged. A failed
        /// PUT throws to the caller with TaxCode already set on the object.
        /// </summary>
        private async Task<User> UpdatePatientTaxCodeAsync(User patient)
        {
            Logger.Info("Enter");

            if (!string.IsNullOrEmpty(mTaxCode) && String.IsNullOrEmpty(patient.TaxCode))
            {
                var result = await UIHelper.WaitQuestionResultTask(this, "", string.Format(this.GetString(Resource.String.question_assign_tax_code_to_patient), mTaxCode));
                if (result == QuestionResult.Positive)
                {
                    SetLoading(true);

                    try
                    {
                        patient.TaxCode = mTaxCode;

                        return await Services.PutObjectAsync<User>("patients", patient);
                    }
                    finally
                    {
                        SetLoading(false);
                    }
                }
            }

            return patient;
        }

        private async Task SearchPatientsAsync(bool clear = true)
        {
            Logger.Info("Enter - Clear: {0}", clear);

            // mIsLoading is set together with the overlay, and the finally block clears both
            // whatever the outcome.
            SetLoading(true);
            mIsLoading = true;

            try
            {
                // The first call creates the list; later calls with clear true empty it so the
                // search starts over.
                if (mPatients == null)
                {
                    mPatients = new PagedList<User>();
                }
                else if (clear)
                {
                    mPatients.ClearAll();
                }

                // Asks for page Number + 1 of the current list; for example, page 3 when
                // mPatients.Number is 2.
                string url = string.Format("patients/inter-groups?taxCode={0}&firstName={1}&lastName={2}&page={3}", mTaxCode, mFirstName, mLastName, mPatients.Number + 1);

                PagedList<User> patients = await Services.GetPagedListAsync<User>(url);

                // New rows are appended, and paging info is taken from the returned page before
                // the adapter is refreshed with the whole list.
                mPatients.AddRange(patients);
                mPatients.SetPaging(patients);
                mPatientAdapter.Patients = mPatients;
                mPatientAdapter.NotifyDataSetChanged();

                // An empty result hides the list and shows the not-found text; otherwise the list
                // is shown.
                if (mPatients == null || mPatients.Count == 0)
                {
                    SetLayout(Layouts.PatientNotFound);
                }
                else
                {
                    SetLayout(Layouts.PatientsFound);
                }
            }
            catch (System.Net.WebException ex)
            {
                // Online, the WebException is shown as an error. Offline in any state other than
                // LoginNeeded or LoginRenewed, nothing is shown.
                if (!await NetworkHelper.IsOnline())
                {
                    // LoginNeeded sends the user to login; after a renewed login the search is
                    // retried from the first page, with no limit on retries.
                    if (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded)
                    {
                        UIHelper.ShowLoginActivity(this, true);
                    }
                    else if (NetworkHelper.GetLatestState() == NetworkStates.LoginRenewed)
                    {
                        await SearchPatientsAsync();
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
                mIsLoading = false;
            }
        }

        private async Task<User> UpdatePatientGroupAsync(User patient, UserGroup userGroup)
        {
            Logger.Info("Enter - Group name: {0}", userGroup.Name);

            // The group is added to the patient in memory before the PUT; the caller takes it out
            // again if the request fails.
            patient.UserGroups.Add(userGroup);

            return await Services.PutObjectAsync<User>("patients", patient);
        }

        /// <summary>
        /// Makes the chosen user current before starting PatientMainActivity with NewTask, then
        /// finishes this screen so back does not return to the search.
        /// </summary>
        private void StartMainActivity(User user)
        {
            Logger.Info("Enter");

            UserHelper.CurrentUser = user;

            Intent intent = new Intent(this, typeof(PatientMainActivity));
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent);
            Finish();
        }

        /// <summary>
        /// Changes only the info text and the list's visibility; the register button stays as it
        /// is.
        /// </summary>
        private void SetLayout(Layouts layout)
        {
            switch (layout)
            {
                case Layouts.PatientsFound:

                    mInfoTextView.Text = GetString(Resource.String.patient_selection_or_checkin);
                    mRecyclerView.Visibility = ViewStates.Visible;

                    break;

                case Layouts.PatientNotFound:

                    mInfoTextView.Text = GetString(Resource.String.patient_not_found);
                    mRecyclerView.Visibility = ViewStates.Gone;

                    break;
            }
        }
    }
}
