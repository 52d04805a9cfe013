/*
 * Shows the ABPM home screen, which has one button to configure a holter and one to download from
 * it. Both buttons choose the target activity from the AbpmTypes user preference: A opens the
 * LanvaRen activities, B opens the Borsam ones, and any other value shows a toast telling the user
 * to check the preferences. The download button first asks for a wake-up time and passes it to the
 * download activity as ticks.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using garderen.Network;
using garderen.Droid.Helpers;
using Exception = System.Exception;
using garderen.Helpers;
using garderen.Domain;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using Environment = Android.OS.Environment;
using FileProvider = Android.Support.V4.Content.FileProvider;
using Android.Net;
using static garderen.Droid.Helpers.UIHelper;
using static garderen.Droid.Helpers.UserInteractionsHelper;
using Android.Support.V4.Content;
using SQLite;
using Debug = System.Diagnostics.Debug;
using Android.Media;
using Console = System.Console;

namespace garderen.Droid.Activities
{
    [Activity(Label = "AbpmHomeActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class AbpmHomeActivity : BaseActivity
    {
        /// <summary>
        /// Extra key used by the download activity to read the wake-up time the user entered.
        /// </summary>
        public const string EXTRA_WAKEUP_TIME_TICKS = "EXTRA_WAKEUP_TIME_TICKS";

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AbpmHomeActivity);

            try
            {
                Initialize(GetString(Resource.String.abpm_holter), HomeButtonStyles.Back);

                Button configureHolterButton = FindViewById<Button>(Resource.Id.abpm_home_configure_holter_button);
                configureHolterButton.Click += (sender, e) =>
                {
                    // The preference is read on each click, so a preference change takes effect
                    // without recreating this screen.
                    switch (UserPreferences.Instance.AbpmTypes)
                    {
                        case AbpmTypes.A:
                            StartActivity(new Intent(this, typeof(AbpmLanvaRenInitializeActivity)));
                            break;
                        case AbpmTypes.B:
                            StartActivity(new Intent(this, typeof(AbpmBorsamInitializeActivity)));
                            break;
                        default:
                            UIHelper.ShowToast(this, GetString(Resource.String.verify_abpm_preferences));
                            break;
                    }
                };

                Button downloadHolterButton = FindViewById<Button>(Resource.Id.abpm_home_download_holter_button);
                downloadHolterButton.Click += (sender, e) =>
                {
                    // The time prompt appears before the holter type is checked, so an unset
                    // preference still asks for a time and then shows the toast.
                    ShowMessageWithTimeInput(this, GetString(Resource.String.insert_wakeup_time), (ts) =>
                    {
                        Type cls = null;
                        switch (UserPreferences.Instance.AbpmTypes)
                        {
                            case AbpmTypes.A:
                                cls = typeof(AbpmLanvaRenDownloadActivity);
                                break;
                            case AbpmTypes.B:
                                cls = typeof(AbpmBorsamDownloadActivity);
                                break;
                            default:
                                UIHelper.ShowToast(this, GetString(Resource.String.verify_abpm_preferences));
                                // Returning here skips creating and starting the intent.
                                return;
                        }

                        Intent i = new Intent(this, cls);
                        // The time goes across as its Ticks value, a long, so the receiving
                        // activity must rebuild it from ticks.
                        i.PutExtra(EXTRA_WAKEUP_TIME_TICKS, ts.Ticks);
                        StartActivity(i);
                    });
                };
            }
            catch (Exception e)
            {
                ManageError(e);
            }
        }
    }
}
