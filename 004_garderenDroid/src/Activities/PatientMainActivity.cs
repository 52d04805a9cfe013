/*
 * Hosts the patient's main screen: a navigation drawer listing the visible measurement categories
 * plus fixed entries, and a content area where fragments are swapped. OnCreate builds the drawer;
 * on a fresh start it shows the home fragment and, when the launching intent carries a measurement
 * as JSON, opens that measurement. Drawer choices show fragments, start other activities or return
 * to login. An Ok result from preferences restarts this activity so the drawer is built again.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;

using garderen.Domain;
using garderen.Droid.Adapters;
using garderen.Droid.Fragments;
using garderen.Droid.Helpers;
using garderen.Helpers;

namespace garderen.Droid.Activities
{
	[Activity(Label = "MainActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class PatientMainActivity : BaseActivity
	{
		/// <summary>
		/// Intent extra key for a Measurement serialized as JSON, read in OnCreate.
		/// </summary>
		public const string EXTRA_MEASUREMENT = "EXTRA_MEASUREMENT";

		/// <summary>
		/// Group id for the category menu items; each item id is an index into the visible category
		/// list, and the selection handler relies on that.
		/// </summary>
		protected const int MENU_GROUP_MEASUREMENT_CATEGORIES = 1; 

		/// <summary>
		/// Request codes; only REQUEST_PREFERENCES is handled in OnActivityResult here.
		/// </summary>
		public const int REQUEST_PREFERENCES = 0;
		public const int REQUEST_ECG_DONGLE = 1;
		public const int REQUEST_LOGIN = 2;
		public const int REQUEST_LOGIN_UPLOAD = 3;
		public const int REQUEST_PATIENT_PROFILE = 4;
		protected TextView mVersion;
		protected TextView mUsername;
		protected NavigationView mNavigationView;
		protected ImageView mLogo;
		protected bool isOrientationChange;

		protected override void OnCreate(Bundle savedInstanceState)
		{ 
			Logger.Info("Enter");

			base.OnCreate(savedInstanceState); 

			Bindings.CrashlyticsKit.Crashlytics.SetString("activity", "MainActivity");

			SetContentView(Resource.Layout.MainActivity);

			// A non-null bundle means the activity is being recreated, so the home fragment and
			// the intent's measurement are not shown a second time.
			isOrientationChange = savedInstanceState != null; 

			RequestedOrientation = ScreenOrientation.Unspecified;

			try
			{
				Initialize(GetString(Resource.String.app_name), HomeButtonStyles.Navigation);

				InitNavigationView();
				UpdateNavigationViewMeasurementCategories();

				if (!isOrientationChange)
				{
					ShowFragment(PatientHomeFragment.NewInstance());

					if ((Intent != null) && (Intent.GetStringExtra(EXTRA_MEASUREMENT) != null))
					{
						Measurement measurement = JsonHelper.FromJson<Measurement>(Intent.GetStringExtra(EXTRA_MEASUREMENT));

						// A measurement in the category with this Id opens EcgActivity with the
						// measurement Id; any other measurement opens the category fragment.
						if (measurement.MeasurementCategory.Id == "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890")
						{
							Intent intent = new Intent(this, typeof(EcgActivity));
							intent.PutExtra(EcgActivity.INTENT_ECG_MEASUREMENT_ID_KEY, measurement.Id);

							StartActivity(intent);
						}
						else
						{
							ShowFragment(MeasurementCategoryFragment.NewInstance(measurement));
						}
					}
				}
			}
			catch (Exception ex)
			{
				ManageError(ex);
			}
		} 

		protected override void OnResume()
		{ 
			Logger.Info("Enter");

			base.OnResume(); 

			Bindings.CrashlyticsKit.Crashlytics.SetString("activity", "MainActivity");
		}

		protected void InitNavigationView()
		{
			Logger.Info("Enter");

			mDrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);

			mNavigationView = FindViewById<NavigationView>(Resource.Id.nav_view);

			if (mNavigationView != null)
			{
				mNavigationView.NavigationItemSelected += delegate (object sender, NavigationView.NavigationItemSelectedEventArgs e)
				{
					// The list is fetched again on each selection and must match the list used to
					// build the menu, or the indexes point to the wrong category.
					List<MeasurementCategory> measurementCategories = UserPreferences.Instance.GetVisibleMeasurementCategories();

					// The ItemId < Count check keeps the index inside the current list; items that
					// fail this test fall through to the fixed-entry checks below.
					if ((e.MenuItem.GroupId == MENU_GROUP_MEASUREMENT_CATEGORIES) && (measurementCategories != null) && (e.MenuItem.ItemId < measurementCategories.Count))
					{
						MeasurementCategory mc = measurementCategories[e.MenuItem.ItemId];

						// Special case for ECG. 

						if (mc.Id == "200a1fa1-cd1f-47cd-8c21-cfa5f28dd890")
						{
							ShowFragment(ECGMeasurementsFragment.NewInstance());
						}
						else if (mc.Id == "da2d2125-6139-420f-bf94-bd5bcc538aa6")
						{
							StartActivity(new Intent(this, typeof(AbpmHomeActivity)));
						}
						else if (mc.Id != "ccdc69a4-37b6-4276-905c-c752ab476027")
						{
							ShowFragment(MeasurementCategoryFragment.NewInstance(mc));
						}
					}
					else if (e.MenuItem.ItemId == Resource.Id.nav_home)
					{
						ShowFragment(PatientHomeFragment.NewInstance(), true, true);
					}
					else if (e.MenuItem.ItemId == Resource.Id.nav_information)
					{
						ShowInformation();
					}
					else if (e.MenuItem.ItemId == Resource.Id.nav_preferences)
					{
						StartActivityForResult(new Intent(this, typeof(PreferencesActivity)), REQUEST_PREFERENCES);
					}
					else if (e.MenuItem.ItemId == Resource.Id.nav_logout)
					{
						UIHelper.ShowLoginActivity(this, true);
					}

					// The drawer closes after every selection, including one that matched no
					// branch.
					mDrawerLayout.CloseDrawers();
				};

				mVersion = mNavigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.nav_version);
				// The same version text as the information screen, shown in the drawer header.
				mVersion.Text = string.Format(GetString(Resource.String.app_version_format), PackageManager.GetPackageInfo(PackageName, 0).VersionName);

				mUsername = mNavigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.nav_username);

				// A doctor's name takes priority over the user's name in the header.
				if (UserHelper.CurrentDoctor != null)
				{
					mUsername.Text = string.Format("{0} {1}", UserHelper.CurrentDoctor.FirstName, UserHelper.CurrentDoctor.LastName);
				}
				else if (UserHelper.CurrentUser != null)
				{
					mUsername.Text = string.Format("{0} {1}", UserHelper.CurrentUser.FirstName, UserHelper.CurrentUser.LastName);
				}

				mLogo = mNavigationView.GetHeaderView(0).FindViewById<ImageView>(Resource.Id.nav_logo);
				mLogo.Click += ShowInformation;
			}
		}

		protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
		{ 
			Logger.Info("Enter");

			base.OnActivityResult(requestCode, resultCode, data);

			if ((requestCode == REQUEST_PREFERENCES) && (resultCode == Result.Ok))
			{
				// The activity restarts rather than refreshing, because the menu-building code
				// only adds items and calling it again would add duplicates.
				StartActivity(typeof(PatientMainActivity));
				Finish();
			}
		}

		protected void UpdateNavigationViewMeasurementCategories()
		{
			Logger.Info("Enter");

			List<MeasurementCategory> measurementCategories = UserPreferences.Instance.GetVisibleMeasurementCategories();

			if (mNavigationView != null)
			{
				IMenuItem mi = mNavigationView.Menu.FindItem(Resource.Id.nav_measurements);

				if (mi != null)
				{
					// When a doctor is signed in, the section title shows "measurements - "
					// followed by CurrentUser's full name, with the name in the primary color.
					if (UserHelper.CurrentDoctor != null)
					{
						// Get username.

						string fullname = string.Format("{0} {1}", UserHelper.CurrentUser.FirstName, UserHelper.CurrentUser.LastName);

						// Define menu title.

						string text = string.Format("{0} - {1}", GetString(Resource.String.measurements), fullname);

						// Define span for username.

						SpannableString ss = new SpannableString(text);

						// For example, with the text "Measurements - Ann Lee" and the name "Ann
						// Lee", startIndex is 15 and endIndex is 22; ExclusiveExclusive keeps the
						// color from spreading to text inserted at either end.
						int startIndex = text.IndexOf(fullname);
						int endIndex = startIndex + fullname.Length;

						ss.SetSpan(new ForegroundColorSpan(UIHelper.GetColor(this, Resource.Color.colorPrimary)), startIndex, endIndex, SpanTypes.ExclusiveExclusive);

						// Set navigation menu title.

						mi.SetTitle(ss);
					}

					ISubMenu sm = mi.SubMenu;

					if ((sm != null) && (measurementCategories != null))
					{
						for (int i = 0; i < measurementCategories.Count; i++)
						{
							MeasurementCategory mc = measurementCategories[i];

							// The item id i ties this menu entry to index i of the category list
							// that the selection handler reads.
							mi = sm.Add(MENU_GROUP_MEASUREMENT_CATEGORIES, i, 0, mc.TranslatedName);

							mi.SetIcon(ResourceHelper.GetDrawableId(this, ResourceHelper.GetBlackIconName(mc)));
						}
					}
				}
			}
		}

		protected void UpdateNavigationViewUsername()
		{
			if (mNavigationView != null)
			{ 
				TextView tv = mNavigationView.FindViewById<TextView>(Resource.Id.nav_username);

				if (tv != null)
				{
					// Shows Username rather than the full name; the null-conditional gives null
					// when no user is signed in.
					tv.Text = UserHelper.CurrentUser?.Username;
				}
			}
		}

		/// <summary>
		/// The default parameters let the drawer handler call this directly while it still fits the
		/// Click event signature.
		/// </summary>
		private void ShowInformation(object sender = null, EventArgs e = null)
		{
			StartActivity(new Intent(this, typeof(InformationActivity)));
		}
	}
}
