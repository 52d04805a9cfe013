/*
 * Lets the current patient edit their own profile, reusing the form, validation and user-building
 * logic of PatientProfileBaseActivity. OnCreate fills the form from UserHelper.CurrentUser. On
 * save, SavePatientAsync builds a User from the form, copies the current user's Id and Username
 * onto it, and sends it with a PUT to "patients". A non-null reply replaces CurrentUser and closes
 * the screen. A null reply offers a retry snackbar.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using garderen.Helpers;
using garderen.Network;
using garderen.Droid.Helpers;
using static garderen.Droid.Helpers.UIHelper;

namespace garderen.Droid.Activities
{
    [Activity(Label = "PatientEditProfileActivity")]
    public class PatientEditProfileActivity : PatientProfileBaseActivity
    {
        /// <summary>
        /// The groups field is hidden below, so it must not count as mandatory in
        /// MandatoryFieldsError.
        /// </summary>
        protected override bool UserGroupsMandatory => false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            garderen.Helpers.Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            try
            {
                Initialize(GetString(Resource.String.patient_edit_profile), HomeButtonStyles.Back);

                // Groups cannot be edited here. GetSelectedUserGroups sends the user's existing
                // groups back unchanged.
                mGroupsInputLayout.Visibility = Android.Views.ViewStates.Gone;

                // With no current user, the form is left blank.
                if (UserHelper.CurrentUser != null)
                {
                    CompleteFields(UserHelper.CurrentUser);
                }
            }
            catch (Exception e)
            {
                ManageError(e);
            }
        }

        private void CompleteFields(Domain.User user)
        {
            Logger.Info("Enter");

            mTaxCode.Text = user.TaxCode;
            mFirstNameInputLayout.EditText.Text = user.FirstName;
            mLastNameInputLayout.EditText.Text = user.LastName;
            // Uses the same "dd/MM/yyyy" pattern that BuildBaseUserObject parses, so an untouched
            // date saves without error.
            mBirthDateInputLayout.EditText.Text = user.BirthDate.ToString("dd/MM/yyyy");

            // The mSelected* fields are filled as well as the text, because the user is built from
            // those objects. An unchanged city is resent without the user picking it again.
            if (user.UserDetail != null)
            {
                if (user.UserDetail.BirthState != null)
                {
                    mBirthStateInputLayout.EditText.Text = user.UserDetail.BirthState.Name;
                    mSelectedBirthState = user.UserDetail.BirthState;
                }
                if (user.UserDetail.BirthCity != null)
                {
                    mBirthCityInputLayout.EditText.Text = user.UserDetail.BirthCity.Name;
                    mSelectedBirthCity = user.UserDetail.BirthCity;
                }
                if (user.UserDetail.City != null)
                {
                    mCityInputLayout.EditText.Text = user.UserDetail.City.Name;
                    mSelectedCity = user.UserDetail.City;
                }
                if (user.UserDetail.DomicileCity != null)
                {
                    mDomicileCityInputLayout.EditText.Text = user.UserDetail.DomicileCity.Name;
                    mSelectedDomicileCity = user.UserDetail.DomicileCity;
                }
                mDomicileAddressInputLayout.EditText.Text = user.UserDetail.DomicileAddress;
            }

            mAddressInputLayout.EditText.Text = user.Address;
            mPhoneInputLayout.EditText.Text = user.PhoneNumber;
            mEmailInputLayout.EditText.Text = user.Email;
            // Any value other than Male is shown as "F", to match the two choices in the sex
            // dropdown.
            mSexInputLayout.EditText.Text = user.UserInfo.Sex == Domain.Sex.Male ? "M" : "F";
            // A null weight or height leaves the field empty. BuildUserInfoObj then saves it as 0.
            mWeightInputLayout.EditText.Text = user.UserInfo.Weight?.ToString();
            mHeightInputLayout.EditText.Text = user.UserInfo.Height?.ToString();
            // A doctor's group is checked when its name equals one of the user's group names. For
            // example, doctor groups {A,B} and user groups {B} check only B.
            var groups = UserHelper.CurrentDoctor.UserGroups.Select(i => i.Name).ToArray();
            var userGroups = user.UserGroups.Select(i => i.Name).ToArray();
            mGroupsEditText.SetItems(GetSelectionItems(groups, userGroups));
            mGroupsEditText.Text = string.Join(",", userGroups);
            mNotesInputLayout.EditText.Text = user.Notes;
        }

        protected override async Task SavePatientAsync()
        {
            Logger.Info("Enter");
            try
            {
                SetLoading(true);
                // MandatoryFieldsError returns true when a required field is empty. In that case
                // the errors are shown on the fields and nothing is sent.
                if (!MandatoryFieldsError())
                {
                    Domain.User patient = BuildBaseUserObject();
                    if (patient != null)
                    {
                        // BuildBaseUserObject sets neither Id nor Username, so both are copied
                        // from the current user for the PUT.
                        patient.Id = UserHelper.CurrentUser.Id;
                        patient.Username = UserHelper.CurrentUser.Username;
                        var savedPatient = await Services.PutObjectAsync<Domain.User>("patients", patient);
                        if (savedPatient != null)
                        {
                            // SavePatientCompleted shows a toast and finishes the activity, so it
                            // is run through RunOnUiThread.
                            RunOnUiThread(() =>
                            {
                                SavePatientCompleted(savedPatient);
                            });
                        }
                        else
                        {
                            ShowTryAgainSnackbar();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ManageError(e);
            }
            finally
            {
                // Runs on every path, including failed validation and exceptions, so the loading
                // state is always cleared.
                SetLoading(false);
            }
        }
        /// <summary>
        /// Stores the server's returned user as CurrentUser, so later screens see the saved values.
        /// </summary>
        protected override void SavePatientCompleted(Domain.User user)
        {
            Logger.Info("Enter");
            UIHelper.ShowToast(this, GetString(Resource.String.patient_check_in_completed));
            UserHelper.CurrentUser = user;
            Finish();
        }

        /// <summary>
        /// Returns the current user's groups as they are. Anything in the hidden picker is ignored.
        /// </summary>
        protected override System.Collections.Generic.List<Domain.UserGroup> GetSelectedUserGroups()
        {
            return UserHelper.CurrentUser.UserGroups;
        }
    }
}
