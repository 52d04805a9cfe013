/*
 * Hosts the main signed-in screen: a navigation drawer whose items swap fragments in the content
 * area or open other activities, with SearchPatientFragment shown first. The drawer header shows
 * the app version, the name of the signed-in doctor or user, and a logo that opens the information
 * screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using garderen.Droid.Fragments;
using garderen.Helpers;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Text;
using garderen.Droid.Helpers;
using Bindings.CrashlyticsKit;
using Android.Content.PM;
using Android.Views;

namespace garderen.Droid.Activities
{
    /// <summary>
    /// The hidden soft input state keeps the keyboard closed when the activity opens, and the
    /// configuration flags stop it from being recreated on rotation.
    /// </summary>
    [Activity(Label = "PatientActivity", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize), WindowSoftInputMode=SoftInput.StateHidden)]
    public class HomeActivity : BaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);
            Crashlytics.SetString("activity", "HomeActivity");
            SetContentView(Resource.Layout.HomeActivity);

            try
            {
                Initialize(GetString(Resource.String.home), HomeButtonStyles.Navigation);
                InitNavigationView();
                ShowFragment(SearchPatientFragment.NewInstance(), true);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        private void InitNavigationView()
        {
            // Stored in the base activity's drawer field so it can be closed after each selection
            // below.
            mDrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            NavigationView navigationView = FindViewById<NavigationView>(Resource.Id.nav_view);
            navigationView.NavigationItemSelected += (sender, e) =>
            {
                if (e.MenuItem.ItemId == Resource.Id.nav_home)
                {
                    ShowFragment(SearchPatientFragment.NewInstance(), true, true);
                }
                else if (e.MenuItem.ItemId == Resource.Id.nav_change_group)
                {
                    // After a new working group is chosen, only a visible MeasurementsFragment is
                    // reloaded; other fragments are left unchanged.
                    UserHelper.SelectWorkingGroup(this, () =>
                    {
                        var visibleFragment = UIHelper.GetVisibleFragment(this);
                        if (visibleFragment is MeasurementsFragment)
                        {
                            (visibleFragment as MeasurementsFragment).LoadMeasurementsExtern();
                        }
                    });
                }
                else if (e.MenuItem.ItemId == Resource.Id.nav_last_measurements)
                {
                    ShowFragment(MeasurementsFragment.NewInstance(GetString(Resource.String.last_measurements), true), true);
                }
                else if (e.MenuItem.ItemId == Resource.Id.nav_information)
                {
                    StartActivity(typeof(InformationActivity));
                }
                else if (e.MenuItem.ItemId == Resource.Id.nav_preferences)
                {
                    StartActivity(typeof(PreferencesActivity));
                }
                else if (e.MenuItem.ItemId == Resource.Id.nav_logout)
                {
                     // Logout opens the login activity through UIHelper with its flag set to true.
                     UIHelper.ShowLoginActivity(this, true);
                }

                // Runs for every selected item, including ones with no matching branch.
                mDrawerLayout.CloseDrawers();
            };

            // The group switch item is made visible only when the doctor belongs to more than one
            // user group; otherwise it keeps the visibility from the menu resource.
            if (UserHelper.CurrentDoctor != null && UserHelper.CurrentDoctor.UserGroups.Count > 1)
            {
                navigationView.Menu.FindItem(Resource.Id.nav_change_group).SetVisible(true);
            }

            TextView version = navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.nav_version);
            version.Text = String.Format(GetString(Resource.String.app_version_format), PackageManager.GetPackageInfo(PackageName, 0).VersionName);

            TextView username = navigationView.GetHeaderView(0).FindViewById<TextView>(Resource.Id.nav_username);
            // The doctor's name takes precedence over the user's; if neither is signed in, the
            // header text stays as the layout sets it.
            if (UserHelper.CurrentDoctor != null)
            {
                username.Text = String.Format("{0} {1}", UserHelper.CurrentDoctor.FirstName, UserHelper.CurrentDoctor.LastName);
            }
            else if (UserHelper.CurrentUser != null)
            {
                username.Text = String.Format("{0} {1}", UserHelper.CurrentUser.FirstName, UserHelper.CurrentUser.LastName);
            }

            ImageView logo = navigationView.GetHeaderView(0).FindViewById<ImageView>(Resource.Id.nav_logo);
            logo.Click += (s, e) => 
            {
                StartActivity(new Intent(this, typeof(InformationActivity)));
            };
        }
    }
}
