/*
 * Form that collects a patient's first and last name, birth date, sex, height and weight and
 * returns them to the calling activity. Each field's change or click handler writes straight into
 * mPatient, so the object follows the form as it is edited. Confirm checks that every field is
 * filled. If so, it puts the patient as JSON in the EXTRA_PATIENT extra, sets an Ok result and
 * finishes; otherwise it shows a message. The birth date is chosen in a date picker, which opens
 * on tap or focus.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Bindings.CrashlyticsKit;
using System;
using System.Globalization;
using garderen.Droid.Helpers;
using garderen.Domain;
using garderen.Helpers;
using Xamarin.Android.Support.V7.AppCompat;

namespace garderen.Droid.Activities {
    [Activity(Label = "PatientProfileActivity", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class PatientProfileActivity : BaseActivity {
        #region Constants
        /// <summary>
        /// Intent extra key under which the patient JSON is returned; the caller reads it from the
        /// result intent.
        /// </summary>
        public const string EXTRA_PATIENT = "EXTRA_PATIENT";
        #endregion

        #region Private & protected attributes
        protected EditText mFirstName;
        protected EditText mLastName;
        protected EditText mBirthDate;
        protected RadioButton mGenderMale;
        protected RadioButton mGenderFemale;
        protected EditText mHeight;
        protected EditText mWeight;
        protected Button mButtonConfirm;
        /// <summary>
        /// BirthDate starts at DateTime.MinValue, which the confirm check treats as not set.
        /// UserInfo is created here so the handlers can write height, weight and sex without a null
        /// check.
        /// </summary>
        protected User mPatient = new User { BirthDate = DateTime.MinValue, UserInfo = new UserInfo() };
        #endregion

        #region Initialization
        protected override void OnCreate(Bundle savedInstanceState) {
            Logger.Info(LOG_ENTER);
            base.OnCreate(savedInstanceState);
            Crashlytics.SetString(ACTIVITY_KEY, nameof(PatientProfileActivity));
            SetContentView(Resource.Layout.PatientProfileActivity);

            try {
                Initialize(GetString(Resource.String.patient_details), HomeButtonStyles.Back);

                mFirstName = FindViewById<EditText>(Resource.Id.profile_firstname);
                mFirstName.TextChanged += (sender, e) => mPatient.FirstName = (sender as EditText).Text;
                mLastName = FindViewById<EditText>(Resource.Id.profile_lastname);
                mLastName.TextChanged += (sender, e) => mPatient.LastName = (sender as EditText).Text;
                mHeight = FindViewById<EditText>(Resource.Id.profile_height);
                mHeight.TextChanged += (sender, e) => {
                    // TryParse uses the device culture for the decimal separator. On failure value
                    // is 0, so empty or invalid text stores 0, which confirm rejects like a
                    // missing value.
                    decimal.TryParse((sender as EditText).Text, out var value);
                    mPatient.UserInfo.Height = value;
                };
                mWeight = FindViewById<EditText>(Resource.Id.profile_weight);
                mWeight.TextChanged += (sender, e) => {
                    decimal.TryParse((sender as EditText).Text, out var value);
                    mPatient.UserInfo.Weight = value;
                };
                mGenderMale = FindViewById<RadioButton>(Resource.Id.profile_gender_male);
                mGenderMale.Click += (sender, e) => mPatient.UserInfo.Sex = Sex.Male;
                mGenderFemale = FindViewById<RadioButton>(Resource.Id.profile_gender_female);
                mGenderFemale.Click += (sender, e) => mPatient.UserInfo.Sex = Sex.Female;
                mBirthDate = FindViewById<EditText>(Resource.Id.profile_birthdate);
                InitBirthDateEditText();

                mButtonConfirm = FindViewById<Button>(Resource.Id.profile_confirm);
                mButtonConfirm.Click += (sender, e) => {
                    // Zero counts as missing for height and weight. Sex is checked through the
                    // radio buttons, not through mPatient.
                    if (string.IsNullOrEmpty(mPatient.FirstName)
                        || string.IsNullOrEmpty(mPatient.LastName)
                        || mPatient.BirthDate == DateTime.MinValue
                        || mPatient.UserInfo.Height == null || mPatient.UserInfo.Height == 0
                        || mPatient.UserInfo.Weight == null || mPatient.UserInfo.Weight == 0
                        || (!mGenderMale.Checked && !mGenderFemale.Checked))
                        UIHelper.ShowMessage(this, GetString(Resource.String.profile_fields_mandatory));
                    else {
                        var resultIntent = new Intent();
                        resultIntent.PutExtra(EXTRA_PATIENT, mPatient.ToJson());
                        SetResult(Result.Ok, resultIntent);
                        Finish();
                    }
                };
            }
            catch (Exception ex) {
                ManageError(ex, null);
            }
        }
        
        /// <summary>
        /// Focus opens the picker on the tap that focuses the field. The HasFocus check makes Click
        /// open it only when the field already had focus, as on a second tap.
        /// </summary>
        private void InitBirthDateEditText() {
            mBirthDate.Click += (sender, args) => {
                if(mBirthDate.HasFocus)
                    BirthDateEditText_DatePick();
            };
            mBirthDate.FocusChange += (sender, args) => {
                if(args.HasFocus)
                    BirthDateEditText_DatePick();
            };
        }
        #endregion

        #region Private & protected methods
        private void SetBirthDate(DateTime birthDate) {
            // The dd/MM/yyyy invariant format is the one BirthDateEditText_DatePick parses back;
            // for example, 5 March 1980 shows as "05/03/1980".
            mBirthDate.Text = birthDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            mPatient.BirthDate = birthDate;
        }

        private void BirthDateEditText_DatePick() {
            // The picker opens at today's date when the field is empty. If the text does not
            // parse, TryParseExact sets time to DateTime.MinValue.
            var time = DateTime.Now;
            if (!string.IsNullOrEmpty(mBirthDate.Text))
                DateTime.TryParseExact(mBirthDate.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out time);

            // Hides the soft keyboard before the picker opens; the chosen date comes back through
            // SetBirthDate.
            UIHelper.DismissKeyboard(mBirthDate);
            UIHelper.ShowDatePicker(this, SetBirthDate, time);
        }
        #endregion
    }
}
