/*
 * Downloads the recorded holter data from the USB device while showing a progress bar. OnCreate
 * reads the wake-up time from the intent and starts the async download without awaiting it. The
 * download checks USB, runs the base-class download with a progress callback, then shows a toast
 * and finishes. On failure it hands the error to ManageAbpmException with a callback that sets the
 * Canceled result and finishes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using garderen.Droid.Helpers;
using garderen.Droid.Utility;
using resId = garderen.Droid.Resource.String;

namespace garderen.Droid.Activities
{
	[Activity(Label = "AbpmBorsamDownloadActivity", ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class AbpmBorsamDownloadActivity : AbpmBorsamBaseActivity
	{
		private ProgressBar mProgressBar;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			garderen.Helpers.Logger.Info("Enter");
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.AbpmBorsamDownloadActivity);
			try
			{
				Initialize(GetString(resId.abpm_holter), HomeButtonStyles.Back);
				// Touches are blocked for the whole activity; nothing here clears the flag.
				Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);

				mProgressBar = FindViewById<ProgressBar>(Resource.Id.abpm_holter_progressbar);

				// A missing extra gives zero ticks, so a zero morning start time.
				var morningStartTime = TimeSpan.FromTicks(Intent.GetLongExtra(AbpmHomeActivity.EXTRA_WAKEUP_TIME_TICKS, 0L));
				// Not awaited; the overload catches its own exceptions, so errors there do not
				// reach the catch below.
				DownloadAsync(morningStartTime);

			}
			catch (Exception ex)
			{
				ManageError(ex);
			}
		}

		private async Task DownloadAsync(TimeSpan wakeupTime)
		{
			garderen.Helpers.Logger.Info("Enter");
						
			try
			{
				await CheckUsb();
				await DownloadAsync(true, wakeupTime, (e) =>
				{			
					// Progress arrives from a background task, so the bar is updated through
					// RunOnUiThread.
					RunOnUiThread(() =>
					{
						mProgressBar.Max = e.Max;
						mProgressBar.Progress = e.Progress;
					});
				});
				UIHelper.ShowToast(this, this.GetString(Resource.String.abpm_holter_download_data_completed));
				Finish();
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
