/*
 * Serves as the entry screen of the ECG flow. It wires five buttons to instructions, start, login,
 * logout and preferences, points the network layer at the configured server, and fills the shared
 * SharedData.Ranges list. When credentials are stored, ranges come from the server while the
 * shared list is empty and are saved offline. With no credentials, or when a load fails offline
 * without a renewed login, one built-in ECG range with three bands is used instead. Login results
 * arrive in OnActivityResult under request code 2, and OnResume keeps the login and logout buttons
 * in step with the stored credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using Range = garderen.Domain.Range;
using garderen.Helpers;
using garderen.Network;
using garderen.Droid.Helpers;
using Android.OS;
using Android.Content;
using Android.Support.V4.App;
using Bindings.CrashlyticsKit;

namespace garderen.Droid.Activities
{
    /// <summary>
    /// Because the activity declares that it handles orientation and screen size changes, Android
    /// does not recreate it on rotation, so OnCreate and the range load do not rerun then.
    /// </summary>
    [Activity(Label = "EcgHomeActivity", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize))]
    public class EcgHomeActivity : BaseActivity
    {
        /// <summary>
        /// Measurement type id attached to the built-in range in InitDefaultECGRange.
        /// </summary>
        private const string DEFAULT_ECG_MEASUREMENT_TYPE_ID = "d5c42bb4-b1bd-46ab-bea4-479b9b01fcce";

        /// <summary>
        /// Overall bounds of the built-in range; the three bands below together span exactly 0 to
        /// 350.
        /// </summary>
        private const string DEFAULT_ECG_RANGE_NAME = "ECG";
        private const int DEFAULT_ECG_RANGE_MIN = 0;
        private const int DEFAULT_ECG_RANGE_MAX = 350;

        /// <summary>
        /// The three bands are contiguous in whole numbers: Low ends at 59 and Normal starts at 60,
        /// Normal ends at 90 and High starts at 91, and High ends at the range's own Max of 350.
        /// Their level orders are 0, 3 and 6.
        /// </summary>
        private const string DEFAULT_ECG_LOW_RANGE_NAME = "Low";
        private const string DEFAULT_ECG_LOW_RANGE_ITEM_CODE = "L3";
        private const string DEFAULT_ECG_LOW_RANGE_ITEM_COLOR = "#0000FF";
        private const string DEFAULT_ECG_LOW_RANGE_ITEM_NAME = "Severely below the limit";
        private const int DEFAULT_ECG_LOW_RANGE_ITEM_ORDER = 0;
        private const int DEFAULT_ECG_LOW_RANGE_ITEM_MIN = 0;
        private const int DEFAULT_ECG_LOW_RANGE_ITEM_MAX = 59;

        private const string DEFAULT_ECG_NORMAL_RANGE_NAME = "Normal";
        private const string DEFAULT_ECG_NORMAL_RANGE_ITEM_CODE = "N";
        private const string DEFAULT_ECG_NORMAL_RANGE_ITEM_COLOR = "#00FF00";
        private const string DEFAULT_ECG_NORMAL_RANGE_ITEM_NAME = "Normal";
        private const int DEFAULT_ECG_NORMAL_RANGE_ITEM_ORDER = 3;
        private const int DEFAULT_ECG_NORMAL_RANGE_ITEM_MIN = 60;
        private const int DEFAULT_ECG_NORMAL_RANGE_ITEM_MAX = 90;

        private const string DEFAULT_ECG_HIGH_RANGE_NAME = "High";
        private const string DEFAULT_ECG_HIGH_RANGE_ITEM_CODE = "U3";
        private const string DEFAULT_ECG_HIGH_RANGE_ITEM_COLOR = "#FF0000";
        private const string DEFAULT_ECG_HIGH_RANGE_ITEM_NAME = "Severely above the limit";
        private const int DEFAULT_ECG_HIGH_RANGE_ITEM_ORDER = 6;
        private const int DEFAULT_ECG_HIGH_RANGE_ITEM_MIN = 91;
        private const int DEFAULT_ECG_HIGH_RANGE_ITEM_MAX = 350;

        /// <summary>
        /// These fields are assigned in OnCreate; UpdateButtons reads the login and logout ones, so
        /// it relies on OnCreate having found them first.
        /// </summary>
        protected Button mButtonInstructions;
        protected Button mButtonStart;
        protected Button mButtonLogin;
        protected Button mButtonLogout;
        protected Button mButtonPreferences;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);
            // Tags crash reports with the current screen name under the key defined by the base
            // activity.
            Crashlytics.SetString(ACTIVITY_KEY, "EcgHomeActivity");
            SetContentView(Resource.Layout.EcgHomeActivity);

            try
            {
                Initialize(null, HomeButtonStyles.None);

                mButtonInstructions = FindViewById<Button>(Resource.Id.ecg_home_instructions);
                mButtonInstructions.Click += (object sender, EventArgs e) =>
                {
                    StartActivity(new Intent(this, typeof(EcgInstructionsActivity)));
                };

                mButtonStart = FindViewById<Button>(Resource.Id.ecg_home_start);
                mButtonStart.Click += (object sender, EventArgs e) => 
                {
                    // With stored credentials, Start goes through LoginActivity using request code
                    // 2, and EcgMainActivity opens only after OnActivityResult sees Result.Ok;
                    // without them, EcgMainActivity opens at once.
                    if (IsLogged())
                    {
                        var intent = new Intent(this, typeof(LoginActivity));
                        StartActivityForResult(intent, 2);
                    }
                    else
                    {
                        StartActivity(new Intent(this, typeof(EcgMainActivity)));
                    }
                };

                mButtonLogin = FindViewById<Button>(Resource.Id.ecg_home_login);
                // Shares request code 2 with the Start button, so a successful login from either
                // one leads to EcgMainActivity.
                mButtonLogin.Click += (object sender, EventArgs e) =>
                {
                    var intent = new Intent(this, typeof(LoginActivity));
                    StartActivityForResult(intent, 2);
                };

                mButtonLogout = FindViewById<Button>(Resource.Id.ecg_home_logout);
                mButtonLogout.Click += (object sender, EventArgs e) => 
                {
                    // Credentials are cleared only after the user confirms; UpdateButtons then
                    // swaps the logout button back to login.
                    UIHelper.ShowQuestion(this, GetString(Resource.String.logout_question), null, (obj, args) =>
                    {
                        UserHelper.Logout();
                        UpdateButtons();

                    }, null, null, null, null, null, true);
                };

                mButtonPreferences = FindViewById<Button>(Resource.Id.ecg_home_preferences);
                mButtonPreferences.Click += (object sender, EventArgs e) =>
                {
                    StartActivity(new Intent(this, typeof(PreferencesActivity)));
                };

                // Uses the server URL saved in preferences, or the built-in default when none is
                // saved; this runs before LoadDataAsync so the ranges request goes to that server.
                Services.SetDefaultApiUrl(PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_SERVER_URL, "https://livecapture.example/live_capture/"));

                // Not awaited: OnCreate returns while the load continues, and the load handles its
                // own failures in its catch block.
                LoadDataAsync();
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Fills SharedData.Ranges, from the server when credentials are stored and the list is
        /// still empty, and with the built-in range otherwise. The loading indicator stays on for
        /// the whole call and is switched off in finally, also after a retry.
        /// </summary>
        protected async Task LoadDataAsync()
        {
            Logger.Info("Enter");

            try
            {
                SetLoading(true);

                if (IsLogged())
                {
                    // An already filled list is kept, so the server is asked again only while the
                    // shared list is empty.
                    if (SharedData.Ranges.Count == 0)
                    {
                        var ranges = await Services.GetPagedListAsync<Range>("ranges");
                        // Each range's items are ordered by Min ascending, so bands with Min 91, 0
                        // and 60 end up as 0, 60, 91, the same order the built-in range uses.
                        ranges.ForEach(range => range.RangeItems.Sort((a, b) => a.Min.CompareTo(b.Min)));
                        // Clearing before adding makes the server result replace the shared ranges
                        // rather than append to them, and the saved offline copy matches it.
                        SharedData.Ranges.Clear();
                        SharedData.Ranges.AddRange(ranges);
                        OfflineHelper.Save(OfflineHelper.RANGES, SharedData.Ranges);
                    }
                }
                else
                {
                    InitDefaultECGRange();
                }
            }
            catch (Exception ex)
            {
                // A failure while offline falls back to the built-in range unless the login was
                // renewed; a failure while online goes to ManageError and leaves the shared list
                // as it was.
                var onlineState = await NetworkHelper.IsOnline();

                if (!onlineState)
                {
                    var status = NetworkHelper.GetLatestState();
                    // If the login was renewed, the load is retried by calling this method
                    // again; each retry repeats this check.
                    if (status == NetworkStates.LoginRenewed)
                    {
                        await LoadDataAsync();
                    }
                    else
                    {
                        SharedData.Ranges.Clear();
                        InitDefaultECGRange();
                    }
                }
                else
                {
                    ManageError(ex);
                }
            }
            finally
            {
                SetLoading(false);
            }
        }

        protected override void OnResume()
        {
            Logger.Info("Enter");

            base.OnResume();
            UpdateButtons();
        }

        /// <summary>
        /// Counts as logged in only when both a username and a password are stored and neither is
        /// empty; no server check is made.
        /// </summary>
        protected bool IsLogged()
        {
            var username = PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_USERNAME);
            var password = PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_PASSWORD);
            return !String.IsNullOrEmpty(username) && !String.IsNullOrEmpty(password);
        }

        /// <summary>
        /// Exactly one of the login and logout buttons is visible at a time; it is called on resume
        /// and after logout so the buttons follow the stored credentials.
        /// </summary>
        protected void UpdateButtons()
        {
            mButtonLogin.Visibility = IsLogged() ? ViewStates.Gone : ViewStates.Visible;
            mButtonLogout.Visibility = IsLogged() ? ViewStates.Visible : ViewStates.Gone;
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Logger.Info("RequestCode: {0}, resultCode: {1}", requestCode, resultCode);

            base.OnActivityResult(requestCode, resultCode, data);

            // Only a successful result for request code 2 continues; a cancelled login or any
            // other code leaves the user on this screen.
            if (requestCode == 2 && resultCode == Result.Ok)
            {
                StartActivity(new Intent(this, typeof(EcgMainActivity)));
            }
        }

        /// <summary>
        /// Replaces the contents of SharedData.Ranges with one range built from the constants
        /// above, holding the Low, Normal and High items in ascending Min order.
        /// </summary>
        protected void InitDefaultECGRange()
        {
            Range range = new Range()
            {
                Min = DEFAULT_ECG_RANGE_MIN,
                Max = DEFAULT_ECG_RANGE_MAX,
                Name = DEFAULT_ECG_RANGE_NAME,
                MeasurementType = new MeasurementType()
                {
                    Id = DEFAULT_ECG_MEASUREMENT_TYPE_ID
                }
            };

            range.RangeItems = new List<RangeItem>()
            {
                new RangeItem()
                {
                    Min = DEFAULT_ECG_LOW_RANGE_ITEM_MIN,
                    Max = DEFAULT_ECG_LOW_RANGE_ITEM_MAX,
                    Name = DEFAULT_ECG_LOW_RANGE_NAME,
                    RangeItemLevel = new RangeItemLevel()
                    {
                        Code = DEFAULT_ECG_LOW_RANGE_ITEM_CODE,
                        Color = DEFAULT_ECG_LOW_RANGE_ITEM_COLOR,
                        Name = DEFAULT_ECG_LOW_RANGE_ITEM_NAME,
                        Order = DEFAULT_ECG_LOW_RANGE_ITEM_ORDER
                    }
                },
                new RangeItem()
                {
                    Min = DEFAULT_ECG_NORMAL_RANGE_ITEM_MIN,
                    Max = DEFAULT_ECG_NORMAL_RANGE_ITEM_MAX,
                    Name = DEFAULT_ECG_NORMAL_RANGE_NAME,
                    RangeItemLevel = new RangeItemLevel()
                    {
                        Code = DEFAULT_ECG_NORMAL_RANGE_ITEM_CODE,
                        Color = DEFAULT_ECG_NORMAL_RANGE_ITEM_COLOR,
                        Name = DEFAULT_ECG_NORMAL_RANGE_ITEM_NAME,
                        Order = DEFAULT_ECG_NORMAL_RANGE_ITEM_ORDER
                    }
                },
                new RangeItem()
                {
                    Min = DEFAULT_ECG_HIGH_RANGE_ITEM_MIN,
                    Max = DEFAULT_ECG_HIGH_RANGE_ITEM_MAX,
                    Name = DEFAULT_ECG_HIGH_RANGE_NAME,
                    RangeItemLevel = new RangeItemLevel()
                    {
                        Code = DEFAULT_ECG_HIGH_RANGE_ITEM_CODE,
                        Color = DEFAULT_ECG_HIGH_RANGE_ITEM_COLOR,
                        Name = DEFAULT_ECG_HIGH_RANGE_ITEM_NAME,
                        Order = DEFAULT_ECG_HIGH_RANGE_ITEM_ORDER
                    }
                },
            };

            // Clearing first means the shared list holds only this single range afterwards,
            // whatever was loaded before.
            SharedData.Ranges.Clear();
            SharedData.Ranges.AddRange(new Range[] { range });
        }
    }
}
