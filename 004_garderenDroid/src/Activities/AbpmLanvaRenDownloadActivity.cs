/*
 * Starts a device download as soon as the screen opens and shows the helper's progress in a
 * progress bar while the window ignores touches. The wake-up time comes from the launching intent.
 * On success the screen goes back. On failure an error dialog is shown, and the screen finishes
 * with a cancelled result.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using System.Threading.Tasks;
using garderen.Droid.Helpers;
using garderen.Droid.Utility;
using garderen.Helpers;

namespace garderen.Droid.Activities
{
    [Activity(Label = "AbpmLanvaRenDownloadActivity", ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class AbpmLanvaRenDownloadActivity : AbpmLanvaRenBaseActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            this.SetContentView(Resource.Layout.AbpmLanvaRenDownloadActivity);

            try
            {
                Initialize(GetString(Resource.String.abpm_holter), HomeButtonStyles.Back);
                this.Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);

                var progressBar = FindViewById<ProgressBar>(Resource.Id.abpm_holter_progressbar);
                // This replaces the helper that base OnCreate made, so the progress handler is
                // attached to the same helper that DownloadAsync and OnDestroy use.
                mLanvaRenHelper = new AbpmLanvaRenHelper(this);
                mLanvaRenHelper.DownloadProgressChanged += (object sender, ProgressEventArgs e) =>
                {
                    progressBar.Max = e.Max;
                    progressBar.Progress = e.Progress;
                };

                // A missing extra reads as 0 ticks, a zero TimeSpan, so a wake-up time is always
                // passed and the same-patient path never prompts for one.
                var wakeupTime = TimeSpan.FromTicks(Intent.GetLongExtra(AbpmHomeActivity.EXTRA_WAKEUP_TIME_TICKS, 0));
                // Not awaited. Failures are caught inside the async method, so the surrounding
                // catch only sees setup errors.
                DownloadAsync(wakeupTime);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        private async Task DownloadAsync(TimeSpan wakeupTime)
        {
            try
            {
                await DownloadAsync(true, wakeupTime);

                base.OnBackPressed();
            }
            catch (Exception ex)
            {
                ManageAbpmException(ex, () =>
                {
                    SetResult(Result.Canceled);
                    Finish();
                });
            }
        }
    }
}
