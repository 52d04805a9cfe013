/*
 * Programs a LanvaRen ABPM device before a recording. The user picks a sampling mode (fixed, auto
 * or sleep), interval spinners, day and night time bounds and two options, then taps start.
 * InitializeAsync connects and reads system info; when a doctor is logged in and the device still
 * holds records for a patient, it asks whether to download them first. DoInitializeAsync syncs the
 * clock, builds a SyreliaABPSystemInfo from the user id, user info and form values, marks each set
 * field in ItemFlag and sends it. The mode radio buttons carry their Mode in Tag, which
 * DoInitializeAsync reads back, while ChangeMode switches which interval spinners are visible.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Globalization;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Widget;
using Android.Views;
using Java.Lang;
using garderen.Helpers;
using garderen.Droid.Helpers;
using garderen.Droid.Utility;
using garderen.Droid.Views;
using resId = garderen.Droid.Resource.String;
using viewId = garderen.Droid.Resource.Id;
using layId = garderen.Droid.Resource.Layout;
using Logger = garderen.Helpers.Logger;

namespace garderen.Droid.Activities
{		
	[Activity(Label = "AbpmLanvaRenInitializeActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]			
	public class AbpmLanvaRenInitializeActivity : AbpmLanvaRenBaseActivity
	{
		/// <summary>
		/// HH:mm text later parsed with TimeSpan.Parse; the night range starts as the day range
		/// reversed.
		/// </summary>
		private const string DEFAULT_DAY_TIME_START = "07:00";
		private const string DEFAULT_DAY_TIME_END = "22:00";
		private static Mode defaultMode = Mode.Fixed;
		/// <summary>
		/// Shared by all three spinners; spinner positions index this array, so adapter and lookup
		/// must use the same one.
		/// </summary>
		private static int[] intervals = { 5, 10, 15, 20, 30, 60, 120 };
		/// <summary>
		/// Both defaults must be members of intervals, since their Array.IndexOf result is used as
		/// the spinner selection.
		/// </summary>
		private static int defaultFixedInterval = 15;
		private static int defaultNightInterval = 60;

		private EditText mDayTimeStart;
		private EditText mDayTimeEnd;
		private EditText mNightTimeStart;
		private EditText mNightTimeEnd;
		private RadioGroup mModeRadioGroup;
		private TextViewWithImages mModeNotesText;
		private ViewGroup mFixedIntervalLayout;
		private ViewGroup mDayIntervalLayout;
		private ViewGroup mNightIntervalLayout;
		private Spinner mFixedInterval;
		private Spinner mDayInterval;
		private Spinner mNightInterval;		
		private CheckBox mDontShowResult;
		private CheckBox mSilenceMode;

		/// <summary>
		/// The numeric values are sent as SampleMode and stored in button tags, so they are part of
		/// the device format.
		/// </summary>
		private enum Mode
		{
			Fixed = 0,
			Auto = 1,
			Sleep = 2
		}

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Logger.Info("Enter");
			base.OnCreate(savedInstanceState);
			SetContentView(layId.AbpmLanvaRenInitializeActivity);
			try
			{
				Initialize(GetString(resId.abpm_holter), HomeButtonStyles.Back, 0);
				mDayTimeStart = FindViewById<EditText>(viewId.day_time_start);
				mDayTimeStart.Text = DEFAULT_DAY_TIME_START;
				UIHelper.ShowTimePickerOnClick(mDayTimeStart);
				// Attached after the default text is set, so it cannot fire before mNightTimeEnd
				// is found; night end then mirrors day start.
				mDayTimeStart.AfterTextChanged += (s, e) => mNightTimeEnd.Text = mDayTimeStart.Text;

				mDayTimeEnd = FindViewById<EditText>(viewId.day_time_end);
				mDayTimeEnd.Text = DEFAULT_DAY_TIME_END;
				UIHelper.ShowTimePickerOnClick(mDayTimeEnd);
				// Night start mirrors day end, keeping the night range as the complement of the
				// day range.
				mDayTimeEnd.AfterTextChanged += (s, e) => mNightTimeStart.Text = mDayTimeEnd.Text;

				mNightTimeStart = FindViewById<EditText>(viewId.night_time_start);
				mNightTimeStart.Text = DEFAULT_DAY_TIME_END;

				mNightTimeEnd = FindViewById<EditText>(viewId.night_time_end);
				mNightTimeEnd.Text = DEFAULT_DAY_TIME_START;

				mModeRadioGroup = FindViewById<RadioGroup>(viewId.mode_radio_group);
				// CheckedChange passes the view id, which the int overload of ChangeMode maps to a
				// Mode.
				mModeRadioGroup.CheckedChange += (object sender, RadioGroup.CheckedChangeEventArgs e) => ChangeMode(e.CheckedId);
				mModeNotesText = FindViewById<TextViewWithImages>(viewId.note_text);

				mFixedIntervalLayout = FindViewById<ViewGroup>(viewId.fixed_interval_layout);
				mDayIntervalLayout = FindViewById<ViewGroup>(viewId.day_interval_layout);
				mNightIntervalLayout = FindViewById<ViewGroup>(viewId.night_interval_layout);

				RadioButton fixedButton = FindViewById<RadioButton>(viewId.mode_fixed_radio_button);
				// The tag holds the Mode as an int, which DoInitializeAsync casts back from the
				// checked button.
				fixedButton.Tag = (int)Mode.Fixed;
				RadioButton autoButton = FindViewById<RadioButton>(viewId.mode_auto_radio_button);
				autoButton.Tag = (int)Mode.Auto;
				RadioButton sleepButton = FindViewById<RadioButton>(viewId.mode_sleep_radio_button);
				sleepButton.Tag = (int)Mode.Sleep;
				
				mFixedInterval = FindViewById<Spinner>(viewId.fixed_interval_spinner);
				mFixedInterval.Adapter = new ArrayAdapter(this, Resource.Layout.support_simple_spinner_dropdown_item, intervals);
				mFixedInterval.SetSelection(Array.IndexOf(intervals, defaultFixedInterval));

				mDayInterval = FindViewById<Spinner>(viewId.day_interval_spinner);
				mDayInterval.Adapter = new ArrayAdapter(this, Resource.Layout.support_simple_spinner_dropdown_item, intervals);
				mDayInterval.SetSelection(Array.IndexOf(intervals, defaultFixedInterval));

				mNightInterval = FindViewById<Spinner>(viewId.night_interval_spinner);
				mNightInterval.Adapter = new ArrayAdapter(this, Resource.Layout.support_simple_spinner_dropdown_item, intervals);
				mNightInterval.SetSelection(Array.IndexOf(intervals, defaultNightInterval));

				mDontShowResult = FindViewById<CheckBox>(viewId.dont_show_result_check_box);
				mSilenceMode = FindViewById<CheckBox>(viewId.silence_mode_check_box);
								
				Button startButton = FindViewById<Button>(viewId.start_button);
				// The returned task is not awaited; InitializeAsync catches its own errors.
				startButton.Click += (sender, e) => InitializeAsync();

				// Sets layout visibility and notes for the default mode only; it does not check a
				// radio button.
				ChangeMode(defaultMode);
			}
			catch (System.Exception ex)
			{
				ManageError(ex);
			}
		}


		private async Task InitializeAsync()
		{
			Logger.Info("Enter");
			SetLoading(true);
			try
			{
				await mLanvaRenHelper.ConnectAsync();
				var systemInfo = await mLanvaRenHelper.GetSystemInfoAsync();				
				string deviceAbpmId = mLanvaRenHelper.GetPatientId(systemInfo);

				// Only a logged-in doctor is warned about records still on the device; otherwise
				// programming goes straight ahead.
				if (UserHelper.CurrentDoctor != null && !string.IsNullOrEmpty(deviceAbpmId) && systemInfo.RecordNum > 0)
				{
					Logger.Warn("Previous ABPM Holter not saved!");
					var result = await ShowPreviousHolterNotSavedWarn(deviceAbpmId, systemInfo.InitTime, systemInfo.RecordNum);
					// Positive downloads the stored data and then programs; Negative programs
					// without downloading; any other answer leaves the device unchanged.
					if (result == QuestionResult.Positive)
					{
						await DownloadAsync(false);
						await DoInitializeAsync();
					}
					else if (result == QuestionResult.Negative)
						await DoInitializeAsync();
				}
				else
					await DoInitializeAsync();
			}
			catch (System.Exception ex)
			{
				ManageAbpmException(ex);
			}
			finally
			{
				SetLoading(false);
			}
		}
		
		/// <summary>
		/// Lets exceptions propagate to InitializeAsync, whose catch reports them through
		/// ManageAbpmException.
		/// </summary>
		private async Task DoInitializeAsync()
		{
			Logger.Info("Enter");
			SetLoading(true);
			var watch = Stopwatch.StartNew();
			try
			{
				await mLanvaRenHelper.SyncTimeAsync();

				var user = UserHelper.CurrentUser;
				var modeRadioButton = mModeRadioGroup.FindViewById<RadioButton>(mModeRadioGroup.CheckedRadioButtonId);
				var mode = (Mode)(int)modeRadioButton.Tag;
				// The user id is cut into three 12-character pieces (characters 0-11, 12-23 and
				// 24-35) for name, patient id and bed id, so it needs at least 36 characters or
				// Substring throws.
				var segmentLength = 12;
				var id = user.Id;
				string patientName = id.Substring(0, segmentLength);
				string patientId = id.Substring(segmentLength, segmentLength);
				string bedId = id.Substring((segmentLength * 2), segmentLength);
				var systemInfo = new Com.Lanvaren.Abpm.SyreliaABPSystemInfo
				{
					PatientName = patientName,
					PatientID = patientId,
					BedID = bedId
				};
				if (user.UserInfo != null)
				{
					systemInfo.Gender = (int)user.UserInfo.Sex;
					// A missing weight or height is sent as 0.
					systemInfo.Weight = (int)user.UserInfo.Weight.GetValueOrDefault();
					systemInfo.Height = (int)user.UserInfo.Height.GetValueOrDefault();
				}

				systemInfo.SampleMode = (int) mode;
				// Only the interval fields of the chosen mode are set: fixed uses SampleInterval,
				// while auto and sleep write the day and night choices into SampleConfig bytes 1
				// and 3.
				if (mode == Mode.Fixed)
				{
					systemInfo.SampleInterval = GetIntValueFromSpinner(mFixedInterval, intervals);					
				}
				else if (mode == Mode.Auto || mode == Mode.Sleep)
				{
					var sampleConfig = systemInfo.SampleConfig;
					// The byte cast keeps every listed interval, since the largest is 120.
					sampleConfig[1] = (byte) GetIntValueFromSpinner(mDayInterval, intervals);
					sampleConfig[3] = (byte) GetIntValueFromSpinner(mNightInterval, intervals);
					// The changed array is assigned back through the setter so systemInfo receives
					// it.
					systemInfo.SampleConfig = sampleConfig;
				}
				// Each field that is set is marked by OR-ing its item flag into ItemFlag.
				systemInfo.ItemFlag = systemInfo.ItemFlag | Com.Lanvaren.Abpm.SyreliaABPItem.BABPItemSampleMode.NItemFlag;
				
				// The day times are minutes of the day: "07:30" gives 7 * 60 + 30 = 450.
				var dayTimeStart = TimeSpan.Parse(mDayTimeStart.Text, CultureInfo.InvariantCulture);
				// Malformed text makes TimeSpan.Parse throw, which ends programming before
				// anything is sent.
				var dayTimeEnd = TimeSpan.Parse(mDayTimeEnd.Text, CultureInfo.InvariantCulture);
				systemInfo.DayTimeStart = (int)dayTimeStart.TotalMinutes;
				systemInfo.DayTimeEnd = (int)dayTimeEnd.TotalMinutes;
				systemInfo.ItemFlag = systemInfo.ItemFlag | Com.Lanvaren.Abpm.SyreliaABPItem.BABPItemDayTime.NItemFlag;

				systemInfo.NoResult = mDontShowResult.Checked;
				systemInfo.ItemFlag = systemInfo.ItemFlag | Com.Lanvaren.Abpm.SyreliaABPItem.BABPItemNoResult.NItemFlag;

				systemInfo.Silence = mSilenceMode.Checked;
				systemInfo.ItemFlag = systemInfo.ItemFlag | Com.Lanvaren.Abpm.SyreliaABPItem.BABPItemSilence.NItemFlag;

				await mLanvaRenHelper.InitializeAsync(systemInfo);
				// Posted to the UI thread because the code after the awaits above may not be
				// running on it.
				RunOnUiThread(() =>
				{
					UIHelper.ShowToast(this, GetString(resId.abpm_holter_programming_done));
					SetResult(Result.Ok);
					Finish();
				});
			}
			finally
			{
				// Loading is cleared here and again in InitializeAsync's finally block.
				SetLoading(false);
				Logger.Debug("Elapsed time (ms): {0}", watch.ElapsedMilliseconds);
			}			
		}

		/// <summary>
		/// An id matching none of the three buttons, such as -1 when the check is cleared, leaves
		/// the layout unchanged.
		/// </summary>
		private void ChangeMode(int selectedModeId)
		{
			if (selectedModeId == Resource.Id.mode_fixed_radio_button)
			{
				ChangeMode(Mode.Fixed);
			}
			else if (selectedModeId == Resource.Id.mode_auto_radio_button)
			{
				ChangeMode(Mode.Auto);
			}
			else if (selectedModeId == Resource.Id.mode_sleep_radio_button)
			{
				ChangeMode(Mode.Sleep);
			}			
		}

		private void ChangeMode(Mode mode)
		{
			Logger.Info("Enter - Mode: {0}", mode.ToString());
			// Both layouts are hidden first, so after the switch only the chosen mode's spinners
			// are visible.
			EnableFixedMeasurementInterval(false);
			EnableDayNightMeasurementInterval(false);
			if (mode == Mode.Fixed)
			{
				EnableFixedMeasurementInterval(true);
				mModeNotesText.Text = GetString(resId.abpm_fixed_mode_notes);
			}
			else if (mode == Mode.Auto || mode == Mode.Sleep)
			{
				EnableDayNightMeasurementInterval(true);
				mModeNotesText.Text = mode == Mode.Auto ? GetString(resId.abpm_auto_mode_notes) : GetString(resId.abpm_sleep_mode_notes);
			}
		}

		private void EnableDayNightMeasurementInterval(bool enable)
		{
			var viewState = enable ? ViewStates.Visible : ViewStates.Gone;
			mDayIntervalLayout.Visibility = viewState;
			mNightIntervalLayout.Visibility = viewState;
		}

		private void EnableFixedMeasurementInterval(bool enable)
		{
			var viewState = enable ? ViewStates.Visible : ViewStates.Gone;
			mFixedIntervalLayout.Visibility = viewState;
		}
			

		private int GetIntValueFromSpinner(Spinner spinner, int[] source)
		{
			// The position is used directly as an index, so the spinner's adapter must be built
			// from the same array.
			return source[spinner.SelectedItemPosition];
		}
	}
}
