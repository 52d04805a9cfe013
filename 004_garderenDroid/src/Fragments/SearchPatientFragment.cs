/*
 * Lets the user search for a patient by name or by tax code and opens the patient selection screen
 * with the entered values, or starts patient registration. The two checkboxes work as a pair:
 * checking one unchecks the other, unchecking one checks the other and clears its own fields, and
 * each input's enabled state follows the active mode. The tax code can also come from a barcode
 * scan whose result arrives in OnActivityResult; the storage permission request and its result
 * handler lead back to the same scan call.
 */
using System;

using Android;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Runtime;
using Android.Content.PM;

using AndroidSegmentedControl.Droid;

using garderen.Helpers;
using garderen.Droid.Helpers;
using garderen.Droid.Activities;
using Android.Support.V4.Content;

namespace garderen.Droid.Fragments
{
	public class SearchPatientFragment : BaseFragment
	{
		#region Fields
		/// <summary>
		/// A last name needs at least this many characters before first name is enabled or a name
		/// search is allowed.
		/// </summary>
		private const int MIN_LAST_NAME_LENGTH = 2;
		/// <summary>
		/// Request codes that tell apart the selection screen result and the storage permission
		/// result.
		/// </summary>
		private const int SEARCH_PATIENTS_REQUEST_CODE = 100;
		private const int STORAGE_REQUEST_CODE = 101;

		protected CheckBox mSearchByNameCheckBox;
		protected CheckBox mSearchByTaxCodeCheckBox;

		protected EditText mFirstName;
		protected EditText mLastName;
		protected EditText mTaxCode;
		protected ImageButton mBarcodeScan;

		protected Button mSearchButton;
		protected Android.Support.Design.Widget.FloatingActionButton mRegisterButton;
		#endregion

		#region Methods
		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <returns>The new instance.</returns>
		public static SearchPatientFragment NewInstance()
		{
			Logger.Info("Enter");
			var f = new SearchPatientFragment();
			return f;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.SearchPatientFragment, container, false);
			try
			{
				this.SetTitle(this.GetString(Resource.String.home));

				this.mSearchByNameCheckBox = view.FindViewById<CheckBox>(Resource.Id.search_by_name_checkBox);
				this.mSearchByTaxCodeCheckBox = view.FindViewById<CheckBox>(Resource.Id.search_by_tax_code_checkBox);

				this.mLastName = view.FindViewById<EditText>(Resource.Id.patient_last_name);
				this.mFirstName = view.FindViewById<EditText>(Resource.Id.patient_first_name);
				this.mTaxCode = view.FindViewById<EditText>(Resource.Id.patient_taxcode);

				// The two handlers drive each other: checking name sets tax code to false, whose
				// handler sets name to true; name is already true, so no further change event
				// fires and the loop stops.
				this.mSearchByNameCheckBox.CheckedChange += (sender, e) => 
				{
					bool isChecked = e.IsChecked;
					if (isChecked)
					{
						this.mSearchByTaxCodeCheckBox.Checked = false;
					}
					else
					{
						this.mSearchByTaxCodeCheckBox.Checked = true;
						this.mFirstName.Text = null;
						this.mLastName.Text = null;
					}
					// First name is enabled only in name mode and only when the last name has at
					// least MIN_LAST_NAME_LENGTH characters.
					this.mFirstName.Enabled = isChecked && (this.mLastName.Text.Length >= MIN_LAST_NAME_LENGTH);
					this.mLastName.Enabled = isChecked;
				};

				this.mSearchByTaxCodeCheckBox.CheckedChange += (sender, e) =>
				{
					bool isChecked = e.IsChecked;
					if (isChecked)
					{
						this.mSearchByNameCheckBox.Checked = false;
					}
					else
					{
						this.mSearchByNameCheckBox.Checked = true;
						this.mTaxCode.Text = null;
					}
					this.mTaxCode.Enabled = isChecked;
					// mBarcodeScan is assigned further down, but this handler only runs on a later
					// change of the checkbox.
					this.mBarcodeScan.Enabled = isChecked;
				};

				this.mLastName.TextChanged += (sender, e) =>
				{
					// Tracks the last name length as the user types: one letter disables first
					// name, two enable it.
					bool isEnabled = e.Text.ToString().Length >= MIN_LAST_NAME_LENGTH;
					this.mFirstName.Enabled = isEnabled;
				};

				this.mBarcodeScan = view.FindViewById<ImageButton>(Resource.Id.patient_search_scan_barcode);
				this.mBarcodeScan.Click += (sender, e) =>
				{
					try
					{
						// When the named scanner package is installed the scan starts at once;
						// otherwise storage permission is needed first, and a grant in
						// OnRequestPermissionsResult starts the scan.
						if (!PackageHelper.IsAppInstalled(this.Context, "com.google.zxing.client.android"))
						{
							if (ContextCompat.CheckSelfPermission(this.Context, Manifest.Permission.WriteExternalStorage) == Permission.Granted)
							{
								BarcodeScannerHelper.ScanTaxCode(this);
							}
							else
							{
								this.RequestPermissions(
									new string[]
									{
										Manifest.Permission.WriteExternalStorage,
										Manifest.Permission.ReadExternalStorage
									},
									SearchPatientFragment.STORAGE_REQUEST_CODE);
							}
						}
						else
						{
							BarcodeScannerHelper.ScanTaxCode(this);
						}
					}
					catch (Exception ex)
					{
						this.ManageError(ex);
					}
				};

				this.mSearchButton = view.FindViewById<Button>(Resource.Id.patient_search);
				this.mSearchButton.Click += (sender, e) => this.SearchPatients();

				this.mRegisterButton = view.FindViewById<Android.Support.Design.Widget.FloatingActionButton>(Resource.Id.patient_register);
				this.mRegisterButton.Click += (sender, e) => 
				{
					var intent = new Intent(this.Context, typeof(Activities.PatientCheckInActivity));
					this.StartActivity(intent);
				};

				// Sets the starting state of the tax code controls from the layout's checkbox,
				// since the handlers run only on changes.
				this.mTaxCode.Enabled = this.mSearchByTaxCodeCheckBox.Checked;
				this.mBarcodeScan.Enabled = this.mSearchByTaxCodeCheckBox.Checked;
			}
			catch (Exception ex)
			{
				this.ManageError(ex);
			}
			return view;
		}

		private void SearchPatients()
		{
			Logger.Info("Enter");
			bool canSearch = false;
			string alertMessage = string.Empty;

			if (mSearchByNameCheckBox.Checked)
			{
				// Name mode needs a last name of at least MIN_LAST_NAME_LENGTH characters and a
				// non-empty first name.
				canSearch = !string.IsNullOrEmpty(this.mLastName.Text) && this.mLastName.Text.Length >= MIN_LAST_NAME_LENGTH && !string.IsNullOrEmpty(this.mFirstName.Text);
				if (!canSearch)
				{
					alertMessage = this.GetString(Resource.String.fields_not_empty);
				}
			}
			else if (mSearchByTaxCodeCheckBox.Checked)
			{
				// Tax code mode needs exactly 16 characters.
				canSearch = !string.IsNullOrEmpty(this.mTaxCode.Text) && this.mTaxCode.Text.Length == 16;
				if (!canSearch)
				{
					alertMessage = this.GetString(Resource.String.taxcode_mandatory);
				}
			}

			// With neither box checked canSearch stays false and the alert shows an empty message.
			if (!canSearch)
			{
				UIHelper.ShowMessage(this.Context, alertMessage, this.GetString(Resource.String.attention));
			}
			else
			{
				var intent = new Intent(this.Context, typeof(PatientSelectionActivity));
				// All three fields are sent; the fields of a mode are cleared when its checkbox is
				// unchecked.
				intent.PutExtra("EXTRA_FIRST_NAME", this.mFirstName.Text);
				intent.PutExtra("EXTRA_LAST_NAME", this.mLastName.Text);
				intent.PutExtra("EXTRA_TAX_CODE", this.mTaxCode.Text);
				StartActivityForResult(intent, SEARCH_PATIENTS_REQUEST_CODE);
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			if (requestCode == STORAGE_REQUEST_CODE)
			{
				// Only the first result, for write storage, decides whether the scan starts.
				if ((grantResults.Length > 0) 
				    && (grantResults[0] == Permission.Granted))
				{
					BarcodeScannerHelper.ScanTaxCode(this);
				}
			}
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			// A successful result for the tax code scanner request fills the tax code field with
			// the scanned value.
			if ((requestCode == BarcodeScannerHelper.TAX_CODE_SCANNER_REQUEST_CODE) 
			    && (resultCode == (int)Result.Ok))
			{
				var taxCode = BarcodeScannerHelper.GetTaxCodeFromIntent(data);
				Logger.Info("Scanned tax code: {0}", taxCode);
				this.mTaxCode.Text = taxCode;
			}

			// Cancelling the selection screen clears all three fields so the next search starts
			// empty.
			if (requestCode == SEARCH_PATIENTS_REQUEST_CODE)
			{
				if (resultCode == (int) Result.Canceled)
				{
					mFirstName.Text = null;
					mLastName.Text = null;
					mTaxCode.Text = null;
				}
			}
		}
		#endregion
	}
}
