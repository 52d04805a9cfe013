/*
 * Holds the shared patient profile form, with its fields, pickers, validation and conversion into
 * a domain User. Subclasses decide how to save and which groups to send. OnCreate finds the views,
 * then wires the pickers. The birth-state list is loaded from "states", and city suggestions are
 * searched as the user types. Chosen states and cities are held in the mSelected* fields, and the
 * save path reads those fields rather than the text. A tax code can be scanned: when the scanner
 * app is missing, storage permission is requested first, and the result comes back through
 * OnActivityResult. The save button calls the abstract SavePatientAsync, which is expected to use
 * MandatoryFieldsError, BuildBaseUserObject and ShowTryAgainSnackbar.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using garderen.Domain;
using garderen.Helpers;
using garderen.Droid.Helpers;
using garderen.Droid.Utility;
using garderen.Network;
using static garderen.Droid.Helpers.UIHelper;

namespace garderen.Droid.Activities
{
    [Activity(Label = "PatientProfileBaseActivity")]
    public abstract class PatientProfileBaseActivity : BaseActivity
    {
        /// <summary>
        /// Sent with the storage permission request, and matched again in
        /// OnRequestPermissionsResult.
        /// </summary>
        private const int STORAGE_REQUEST_CODE = 100;

        protected EditText mTaxCode;
        protected ImageButton mScanTaxCode;
        protected Android.Support.Design.Widget.TextInputLayout mFirstNameInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mLastNameInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mBirthDateInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mBirthStateInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mBirthCityInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mAddressInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mCityInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mDomicileAddressInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mDomicileCityInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mPhoneInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mEmailInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mSexInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mWeightInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mHeightInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mGroupsInputLayout;
        protected Android.Support.Design.Widget.TextInputLayout mNotesInputLayout;
        protected EditTextSelection mGroupsEditText;

        /// <summary>
        /// These hold the objects picked from the dropdowns. Typing alone never changes them; only
        /// a pick from a list, or a subclass, sets them. BuildUserDetailObj sends them as they are.
        /// </summary>
        protected State mSelectedBirthState;
        protected garderen.Domain.City mSelectedBirthCity;
        protected garderen.Domain.City mSelectedCity;
        protected garderen.Domain.City mSelectedDomicileCity;
        /// <summary>
        /// Set when a birth state is picked. While false, the birth city is not checked at all in
        /// MandatoryFieldsError.
        /// </summary>
        protected bool mBirthCityMandatory;

        /// <summary>
        /// When true, MandatoryFieldsError also requires the groups field to be non-empty.
        /// </summary>
        protected abstract bool UserGroupsMandatory { get; }

        /// <summary>
        /// Run by the save button and by the retry action of ShowTryAgainSnackbar.
        /// </summary>
        protected abstract Task SavePatientAsync();
        protected abstract void SavePatientCompleted(User user);
        /// <summary>
        /// Supplies the UserGroups of the User that BuildBaseUserObject builds.
        /// </summary>
        protected abstract List<UserGroup> GetSelectedUserGroups();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            // The layout must be set before the FindViewById calls below, or they find nothing.
            SetContentView(Resource.Layout.PatientProfileBaseActivity);
            try
            {
                mTaxCode = FindViewById<EditText>(Resource.Id.check_in_patient_tax_code);
                mFirstNameInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_name_input_layout);
                mLastNameInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_surname_input_layout);
                mBirthDateInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_birth_date_input_layout);
                mBirthStateInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_birth_state_input_layout);
                mBirthCityInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_birth_city_input_layout);
                mAddressInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_address_input_layout);
                mCityInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_city_input_layout);
                mDomicileAddressInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_domicile_address_input_layout);
                mDomicileCityInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_domicile_city_input_layout);
                mPhoneInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_phone_input_layout);
                mEmailInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_email_input_layout);
                mSexInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_sex_input_layout);
                mWeightInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_weight_input_layout);
                mHeightInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_height_input_layout);
                mGroupsInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_groups_input_layout);
                mGroupsEditText = FindViewById<EditTextSelection>(Resource.Id.check_in_patient_groups_input);
                mNotesInputLayout = FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.check_in_patient_notes_input_layout);

                // The views must already be found here, because these initialisers attach handlers
                // and adapters to them. InitStateList is started without being awaited, so
                // OnCreate carries on while the states load.
                InitStateList();
                InitBirthDateEditText();
                InitAutoCompleteTextOnlyChoice(mSexInputLayout.EditText as AutoCompleteTextView, new string[] { "M", "F" });
                InitCityAutoCompleteEdit(mBirthCityInputLayout.EditText as AutoCompleteTextView, CityType.BirthCity);
                InitCityAutoCompleteEdit(mCityInputLayout.EditText as AutoCompleteTextView, CityType.City);
                InitCityAutoCompleteEdit(mDomicileCityInputLayout.EditText as AutoCompleteTextView, CityType.DomicileCity);

                // Offers every group of the current doctor. None is checked, because no selected
                // names are passed.
                var groups = UserHelper.CurrentDoctor.UserGroups.Select(i => i.Name).ToArray();
                mGroupsEditText.SetItems(GetSelectionItems(groups));
                mScanTaxCode = FindViewById<ImageButton>(Resource.Id.check_in_patient_tax_code_scanner);
                // When the scanner app is installed, scanning starts at once. When it is not,
                // WriteExternalStorage must be granted first. Otherwise both storage permissions
                // are requested, and OnRequestPermissionsResult starts the scan once they are
                // granted.
                mScanTaxCode.Click += delegate
                   {
                       try
                       {
                           if (!PackageHelper.IsAppInstalled(this, BarcodeScannerHelper.ZXING_PACKAGE_NAME))
                           {
                               if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted)
                               {
                                   BarcodeScannerHelper.ScanTaxCode(this);
                               }
                               else
                               {
                                   ActivityCompat.RequestPermissions(this, new[] { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.ReadExternalStorage }, STORAGE_REQUEST_CODE);
                               }
                           }
                           else
                           {
                               BarcodeScannerHelper.ScanTaxCode(this);
                           }
                       }
                       catch (Exception e)
                       {
                           ManageError(e);
                       }

                   };

                Button saveButton = FindViewById<Button>(Resource.Id.check_in_patient_save);
                saveButton.Click += delegate (object sender, EventArgs args)
                {
                    // The returned task is not awaited. Errors inside are handled by the
                    // subclass's own try/catch.
                    SavePatientAsync();
                };
            }
            catch (Exception e)
            {
                ManageError(e);
            }
        }

        protected void ShowTryAgainSnackbar()
        {
            // The action reruns the whole save, including validation, using the form's current
            // contents.
            var tryAgainAction = new Action<View>((View view) =>
            {
                SavePatientAsync();
            });

            // Posted to the UI thread so it can be called after an await.
            RunOnUiThread(() =>
            {
                ShowSnackbar(this, GetString(Resource.String.patient_check_in_error),
                    Snackbar.LengthLong, GetString(Resource.String.try_again), tryAgainAction);
            });
        }

        protected User BuildBaseUserObject()
        {
            // Throws FormatException unless the text is exactly dd/MM/yyyy; for example
            // "05/03/1980" parses to 5 March 1980. MandatoryFieldsError only rules out an empty
            // field, so a caller must catch this.
            var birthDate = DateTime.ParseExact(mBirthDateInputLayout.EditText.Text, "dd/MM/yyyy", CultureInfo.InvariantCulture);

            // Blank text fields become null through GetStringOrNull. Type is always "PATIENT". Id
            // and Username are left for the caller to set.
            User patient = new User
            {
                FirstName = GetStringOrNull(mFirstNameInputLayout.EditText),
                LastName = GetStringOrNull(mLastNameInputLayout.EditText),
                BirthDate = birthDate,
                Address = GetStringOrNull(mAddressInputLayout.EditText),
                Email = GetStringOrNull(mEmailInputLayout.EditText),
                PhoneNumber = GetStringOrNull(mPhoneInputLayout.EditText),
                Type = "PATIENT",
                TaxCode = GetStringOrNull(mTaxCode),
                UserInfo = BuildUserInfoObj(),
                UserDetail = BuildUserDetailObj(),
                UserGroups = GetSelectedUserGroups(),
                Notes = GetStringOrNull(mNotesInputLayout.EditText)
            };

            return patient;
        }

        /// <summary>
        /// An empty weight or height becomes 0, not null. A comma or a dot is read as the decimal
        /// separator, whatever the device culture; non-numeric text throws. Sex is M only when the
        /// text is exactly "M".
        /// </summary>
        private UserInfo BuildUserInfoObj()
        {
            var weight = mWeightInputLayout.EditText.Text;
            var height = mHeightInputLayout.EditText.Text;
            return new UserInfo
            {
                Sex = mSexInputLayout.EditText.Text.Equals("M") ? Sex.Male : Sex.Female,
                Weight = decimal.Parse(!string.IsNullOrEmpty(weight) ? weight.Replace(",", ".") : "0", CultureInfo.InvariantCulture),
                Height = decimal.Parse(!string.IsNullOrEmpty(height) ? height.Replace(",", ".") : "0", CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// Uses the last objects picked from the lists, not the text in the fields. A field whose
        /// text was edited but never re-picked still sends the old object.
        /// </summary>
        private UserDetail BuildUserDetailObj()
        {
            return new UserDetail
            {
                BirthState = mSelectedBirthState,
                BirthCity = mSelectedBirthCity,
                City = mSelectedCity,
                DomicileCity = mSelectedDomicileCity,
                DomicileAddress = GetStringOrNull(mDomicileAddressInputLayout.EditText)
            };
        }

        protected bool MandatoryFieldsError()
        {
            // Every check is added to the list before Any runs, so all empty fields show their
            // errors at once rather than stopping at the first. Returns true when at least one
            // field is in error.
            var fieldsErrors = new List<bool>();

            fieldsErrors.Add(CheckField(mFirstNameInputLayout, Resources.GetInteger(Resource.Integer.patient_check_in_first_name_limit)));
            fieldsErrors.Add(CheckField(mLastNameInputLayout, Resources.GetInteger(Resource.Integer.patient_check_in_last_name_limit)));
            fieldsErrors.Add(CheckField(mBirthDateInputLayout));
            fieldsErrors.Add(CheckField(mBirthStateInputLayout));
            // The && skips CheckField when the birth city is not mandatory, so that field is
            // neither flagged nor cleared.
            fieldsErrors.Add(mBirthCityMandatory && CheckField(mBirthCityInputLayout));
            fieldsErrors.Add(CheckField(mSexInputLayout));
            fieldsErrors.Add(UserGroupsMandatory && CheckField(mGroupsInputLayout));

            return fieldsErrors.Any(b => b);
        }

        /// <summary>
        /// Clears any old error, then flags the field only if it is empty. maxFieldLength only
        /// changes the message and is not checked against the text.
        /// </summary>
        private bool CheckField(Android.Support.Design.Widget.TextInputLayout inputLayout, int maxFieldLength = 0)
        {
            inputLayout.Error = null;
            bool emptyField = string.IsNullOrEmpty(inputLayout.EditText.Text);
            if (emptyField)
            {
                SetFieldError(inputLayout, maxFieldLength);
            }
            return emptyField;
        }

        /// <summary>
        /// With a positive limit, the message becomes the chars-limit text formatted with that
        /// number; for example 50 is written into field_mandatory_chars_limit. Otherwise the plain
        /// mandatory text is used.
        /// </summary>
        private void SetFieldError(Android.Support.Design.Widget.TextInputLayout inputLayout, int maxFieldLength = 0)
        {
            string fieldError = GetString(Resource.String.field_mandatory);
            if (maxFieldLength > 0)
            {
                fieldError = string.Format(GetString(Resource.String.field_mandatory_chars_limit), maxFieldLength);
            }
            inputLayout.Error = fieldError;
        }

        /// <summary>
        /// The keyboard is dismissed and the dropdown opened on focus changes and clicks, so the
        /// value comes from the fixed items rather than from typing.
        /// </summary>
        private void InitAutoCompleteTextOnlyChoice<T>(AutoCompleteTextView autoCompleteTextView, T[] items)
        {
            autoCompleteTextView.FocusChange += delegate
            {
                DismissKeyboard(autoCompleteTextView);
                autoCompleteTextView.ShowDropDown();
            };

            autoCompleteTextView.Click += delegate
            {
                DismissKeyboard(autoCompleteTextView);
                autoCompleteTextView.ShowDropDown();
            };

            autoCompleteTextView.Adapter = new ArrayAdapter<T>(this, Resource.Layout.select_dialog_item_material, items);
        }

        /// <summary>
        /// Loads the states from the service and shows a loading state meanwhile. The outer finally
        /// clears it even when ManageError handles a failure.
        /// </summary>
        private async Task InitStateList()
        {
            try
            {
                List<State> states;
                try
                {
                    SetLoading(true);
                    states = await Services.GetListAsync<State>("states");
                    var adapter = new ArrayAdapter<State>(this, Resource.Layout.select_dialog_item_material, states);
                    // The adapter and ItemClick handler are attached on the UI thread because they
                    // change views.
                    RunOnUiThread(() =>
                    {
                        var autoCompleteTextView = mBirthStateInputLayout.EditText as AutoCompleteTextView;
                        autoCompleteTextView.Adapter = adapter;
                        autoCompleteTextView.ItemClick += (sender, e) =>
                        {
                            mSelectedBirthState = e.Parent.GetItemAtPosition(e.Position).Cast<State>();
                            // Only the state whose Id is "100" shows the birth-city field and
                            // makes it mandatory. Any other state hides the field and makes it
                            // optional.
                            if ("100".Equals(mSelectedBirthState.Id))
                            {
                                mBirthCityInputLayout.Visibility = Android.Views.ViewStates.Visible;
                                mBirthCityMandatory = true;
                            }
                            else
                            {
                                mBirthCityInputLayout.Visibility = Android.Views.ViewStates.Gone;
                                mBirthCityMandatory = false;
                            }
                        };
                    });

                }
                catch (Exception e)
                {
                    ManageError(e);
                }
            }
            finally
            {
                SetLoading(false);
            }
        }

        private void InitBirthDateEditText()
        {
            EditText birthDateEdit = mBirthDateInputLayout.EditText;

            // The first tap focuses the field, and FocusChange opens the picker. Click opens it
            // only on later taps, when the field already has focus, so a single tap opens one
            // picker.
            birthDateEdit.Click += (object sender, EventArgs e) =>
            {
                if (birthDateEdit.HasFocus)
                {
                    OpenDatePicker();
                }
            };

            birthDateEdit.FocusChange += (object sender, View.FocusChangeEventArgs e) =>
            {
                if (e.HasFocus)
                {
                    OpenDatePicker();
                }
            };

            // Starts the picker at the field's current date. Empty text starts it at now. Text
            // that does not parse leaves TryParseExact's output at DateTime.MinValue.
            void OpenDatePicker()
            {
                DateTime selectedDateTime = DateTime.Now;
                if (!string.IsNullOrEmpty(birthDateEdit.Text))
                {
                    DateTime.TryParseExact(birthDateEdit.Text, "dd/MM/yyyy",
                                        CultureInfo.InvariantCulture, DateTimeStyles.None, out selectedDateTime);
                }
                DismissKeyboard(birthDateEdit);
                // The chosen date is written back in the same dd/MM/yyyy pattern that
                // BuildBaseUserObject parses.
                ShowDatePicker(this, (DateTime date) => { birthDateEdit.Text = date.ToString("dd/MM/yyyy"); }, selectedDateTime);
            }
        }

        protected List<UserGroup> GetGroupsByName(string[] names)
        {
            var groups = new List<UserGroup>();
            foreach (var name in names)
            {
                // Every name must match one of the current doctor's groups, or First throws
                // InvalidOperationException to the caller.
                UserGroup group = UserHelper.CurrentDoctor.UserGroups.First(i => name.Equals(i.Name));
                if (group != null)
                {
                    groups.Add(group);
                }
            }
            return groups;
        }

        private enum CityType { BirthCity, City, DomicileCity };

        /// <summary>
        /// All three city fields share one TextChanged search handler. The CityType passed here
        /// decides which mSelected* field a pick updates.
        /// </summary>
        private void InitCityAutoCompleteEdit(AutoCompleteTextView autoCompleteTextView, CityType type)
        {
            autoCompleteTextView.TextChanged += CityAutoComplete_TextChanged;
            autoCompleteTextView.ItemClick += (sender, e) =>
            {
                var selectedItem = e.Parent.GetItemAtPosition(e.Position).Cast<Domain.City>();

                switch (type)
                {
                    case CityType.BirthCity:
                        mSelectedBirthCity = selectedItem;
                        break;
                    case CityType.City:
                        mSelectedCity = selectedItem;
                        break;
                    case CityType.DomicileCity:
                        mSelectedDomicileCity = selectedItem;
                        break;
                }
            };
        }

        private void CityAutoComplete_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Searches only from three characters on: "abc" triggers a search, "ab" does not.
            if (e.Text.ToString().Length > 2)
            {
                SearchCity(sender as AutoCompleteTextView, e.Text.ToString());
            }
        }

        /// <summary>
        /// Replaces the adapter with the cities whose names start with the typed text, then opens
        /// the dropdown.
        /// </summary>
        private async Task SearchCity(AutoCompleteTextView autoCompleteTextView, string startString)
        {
            var cities = await Services.GetListAsync<Domain.City>("cities/by-name-starts-with?name=" + startString);
            autoCompleteTextView.Adapter = new ArrayAdapter<Domain.City>(this, Resource.Layout.select_dialog_item_material, cities);
            autoCompleteTextView.ShowDropDown();
        }

        private string GetStringOrNull(EditText editText)
        {
            if (string.IsNullOrEmpty(editText.Text))
            {
                return null;
            }
            return editText.Text;
        }

        /// <summary>
        /// Builds one SelectionItem per item, checked when the same string is in selectedItems. For
        /// example, items {A,B,C} with selected {B} check only B. A null selectedItems leaves all
        /// of them unchecked.
        /// </summary>
        protected List<SelectionItem> GetSelectionItems(string[] items, string[] selectedItems = null)
        {
            List<SelectionItem> selectionItems = new List<SelectionItem>();
            foreach (var item in items)
            {
                bool check = false;
                if (selectedItems != null)
                {
                    check = selectedItems.FirstOrDefault(i => i.Equals(item)) != null;
                }
                selectionItems.Add(new SelectionItem() { Value = item, Checked = check });
            }
            return selectionItems;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] global::Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == STORAGE_REQUEST_CODE)
            {
                // Only the first result is checked, which matches WriteExternalStorage, the first
                // permission requested.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    BarcodeScannerHelper.ScanTaxCode(this);
                }
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Android.Content.Intent data)
        {
            Logger.Info("RequestCode: {0}, resultCode: {1}", requestCode, resultCode);
            base.OnActivityResult(requestCode, resultCode, data);
            // Only a successful scan with the scanner's request code writes to the tax code field.
            // A cancelled scan leaves the field as it was.
            if (requestCode == BarcodeScannerHelper.TAX_CODE_SCANNER_REQUEST_CODE && resultCode == Result.Ok)
            {
                var taxCode = BarcodeScannerHelper.GetTaxCodeFromIntent(data);
                Logger.Info("Scanned tax code: {0}", taxCode);
                mTaxCode.Text = taxCode;
            }
        }
    }
}
