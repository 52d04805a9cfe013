using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;

using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Network;
using System.Collections.Generic;

namespace garderen.Droid.Activities
{
	[Activity(Label = "PatientCheckInActivity",
		ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation,
		WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
	public class PatientCheckInActivity : PatientProfileBaseActivity
	{
		/// <summary>
		/// Intent extra keys used by the caller to prefill the form.
		/// </summary>
		public const string EXTRA_TAX_CODE = "EXTRA_TAX_CODE";
		public const string EXTRA_FIRST_NAME = "EXTRA_FIRST_NAME";
		public const string EXTRA_LAST_NAME = "EXTRA_LAST_NAME";

		/// <summary>
		/// Group selection is not required, because the patient always goes to the current working
		/// group.
		/// </summary>
		protected override bool UserGroupsMandatory { get { return false; } }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Logger.Info("Enter");
			base.OnCreate(savedInstanceState);
			try
			{
				Initialize(GetString(Resource.String.patient_checkin), HomeButtonStyles.Back);

				// Fill the tax code field according to the value sent by patient identity activity
				mTaxCode.Text = Intent.GetStringExtra(EXTRA_TAX_CODE);

				// Fill the name field according to the value sent by patient identity activity
				mFirstNameInputLayout.EditText.Text = Intent.GetStringExtra(EXTRA_FIRST_NAME);

				mLastNameInputLayout.EditText.Text = Intent.GetStringExtra(EXTRA_LAST_NAME);

				// Nascondo il gruppo di assegnamento dell'utente in quanto deve essere
				// assunto come default il gruppo corrente
				mGroupsInputLayout.Visibility = ViewStates.Gone;
			}
			catch (Exception exc)
			{
				ManageError(exc, null, true, true);
			}
		}

		protected override async System.Threading.Tasks.Task SavePatientAsync()
		{
			Logger.Info("Enter");
			try
			{
				SetLoading(true);

				if (!MandatoryFieldsError())
				{
					User patient = BuildBaseUserObject();

					if (patient != null)
					{
						// Get username according to first name, last name and birthdate
						string strUrl = String.Format("systemUsers/available-username?firstName={0}&lastName={1}&year={2}",
							patient.FirstName, patient.LastName, patient.BirthDate.Year);

						// If the server returns no suggested username, the patient is posted
						// without one.
						string username = await Services.GetObjectAsync<string>(strUrl);
						if (username != null)
							patient.Username = username;

						var user = await Services.PostObjectAsync<User>("patients", patient);

						if (user != null)
						{
							SavePatientCompleted(user);
						}
						else
						{
							// A null response is treated as a failure the user can retry.
							ShowTryAgainSnackbar();
						}
					}
				}
			}
			catch (Exception exc)
			{
				ManageError(exc, null, true, true);
			}
			finally
			{
				SetLoading(false);
			}
		}

		/// <summary>
		/// Patient saved: return to dashboard
		/// </summary>
		/// <param name="user"></param>
		protected override void SavePatientCompleted(User user)
		{
			Logger.Info("Enter");

			// Notifico avvenuta registrazione
			UIHelper.ShowToast(this, GetString(Resource.String.patient_check_in_completed), ToastLength.Short);

			// Set current user
			UserHelper.CurrentUser = user;

			// Start main activity
			var intent = new Intent(this, typeof(PatientMainActivity));
			StartActivity(intent);

			// End of session
			Finish();
		}

		protected override List<UserGroup> GetSelectedUserGroups()
		{
			var groups = new List<UserGroup>();
			// Exactly one group, the current working group, whatever the form contains.
			groups.Add(UserHelper.CurrentWorkingGroup);
			return groups;
		}
	}
}
