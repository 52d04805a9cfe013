/*
 * Entry screen of the ECG area. On a fresh start it sends the user to the real-time ECG screen and
 * closes itself when no user is logged in; otherwise it shows the measurements fragment. When the
 * activity is recreated with saved state, this step is skipped so the restored fragment stays. The
 * options menu shows login or logout/profile depending on the current user. A successful login
 * (request code 2) and a logout both rebuild the menu.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Bindings.CrashlyticsKit;
using System;
using garderen.Droid.Fragments;
using garderen.Droid.Helpers;
using garderen.Helpers;
using Xamarin.Android.Support.V7.AppCompat;

namespace garderen.Droid.Activities {
    [Activity(Label = "EcgMainActivity", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
    public class EcgMainActivity : BaseActivity {

        #region Private & protected attributes

        /// <summary>
        /// Set in OnCreate; true when the activity was recreated with saved state.
        /// </summary>
        protected bool isOrientationChange; // To determine wether if the screen was rotated or not

        #endregion

        #region Initialization
        protected override void OnCreate(Bundle savedInstanceState) {
            Logger.Info(LOG_ENTER);
            base.OnCreate(savedInstanceState);
            Crashlytics.SetString(ACTIVITY_KEY, nameof(EcgMainActivity));
            SetContentView(Resource.Layout.EcgMainActivity);
            
            // Non-null saved state means fragments are restored by the system, so the fragment
            // from the first creation is not added again.
            isOrientationChange = savedInstanceState != null;

            RequestedOrientation = ScreenOrientation.Unspecified;

            try {
                Initialize(GetString(Resource.String.app_name));

                if (!isOrientationChange) {
                    if (UserHelper.CurrentUser == null) {
                        // Finishing after starting the real-time screen keeps this activity out of
                        // the back stack.
                        UIHelper.ShowEcgRealTimeActivity(this);
                        Finish();
                    } else
                        ShowFragment(ECGMeasurementsFragment.NewInstance());
                }
            }
            catch (Exception ex) {
                ManageError(ex, null);
            }
        }
        protected override void OnResume() {
            Logger.Info(LOG_ENTER);
            base.OnResume();
            Crashlytics.SetString(ACTIVITY_KEY, nameof(EcgMainActivity));
        }

        protected override void OnDestroy() {
            Logger.Info(LOG_ENTER);
            base.OnDestroy();
        }

        #endregion

        #region BaseActivity overrides
        public override bool OnCreateOptionsMenu(IMenu menu) {
            Logger.Info(LOG_ENTER);
            MenuInflater.Inflate(Resource.Menu.EcgHomeMenu, menu);
            // The menu items depend on the user at the moment of inflation, so login and logout
            // call InvalidateOptionsMenu to rebuild it.
            menu.FindItem(Resource.Id.nav_login).SetVisible(UserHelper.CurrentUser == null);
            menu.FindItem(Resource.Id.nav_logout).SetVisible(UserHelper.CurrentUser != null);
            menu.FindItem(Resource.Id.nav_profile).SetVisible(UserHelper.CurrentUser != null);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item) {
            Logger.Info(LOG_ENTER);
            if (item.ItemId == Resource.Id.nav_logout) {
                // Logout runs only from the positive answer; no title is given.
                UIHelper.ShowQuestion(this, GetString(Resource.String.logout_question),
                    null, (sender, args) => Logout());
                return true;
            }
            else if (item.ItemId == Resource.Id.nav_login) {
                var newIntent = new Intent(this, typeof(LoginActivity));
                // Request code 2 is matched in OnActivityResult.
                StartActivityForResult(newIntent, 2);
                return true;
            }
            else if (item.ItemId == Resource.Id.nav_profile) {
                // This branch does not return true, so the item also goes on to
                // base.OnOptionsItemSelected.
                if (UserHelper.CurrentUser != null) {
                    UIHelper.ShowMessage(this,
                        string.Format("{0} {1} {2}", GetString(Resource.String.profile_alert_text),
                        UserHelper.CurrentUser.FirstName, UserHelper.CurrentUser.LastName));
                }
            }

            return base.OnOptionsItemSelected(item);
        }
        #endregion

        #region HomeActivity Private & protected methods

        protected void Logout() {
            Logger.Info(LOG_ENTER);
            UserHelper.Logout(true);

            // If the measurements fragment is visible the activity closes; otherwise only the menu
            // is rebuilt so login shows again.
            if (UIHelper.GetVisibleFragment(this) is ECGMeasurementsFragment)
                Finish();
            else
                InvalidateOptionsMenu();
        }
        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) {
            Logger.Info("RequestCode: {0}, resultCode: {1}" , requestCode, resultCode);
            base.OnActivityResult(requestCode, resultCode, data);

            // A cancelled or failed login leaves the menu as it is.
            if (requestCode == 2 && resultCode == Result.Ok)
                InvalidateOptionsMenu();
        }

        #endregion
    }
}
