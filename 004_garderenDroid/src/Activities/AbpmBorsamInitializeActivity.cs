/*
 * Lets the user program a blood-pressure holter over the connection that the base activity
 * manages. The form holds an initial pressure, day and night times and intervals, a maximum
 * inflation pressure and device flags. A spinner of three presets fills the pressure and interval
 * boxes, and the reset button applies the current preset again. The start button runs
 * InitializeAsync. It checks the connection and looks for unsaved patient data on the device,
 * which may be downloaded first. It then calls DoInitializeAsync, which sends a fixed sequence of
 * protocol commands built from the form and finishes the activity with Result.Ok.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Widget;
using Java.Lang;
using garderen.Domain;
using garderen.Droid.Helpers;
using static garderen.Droid.Helpers.UIHelper;
using static garderen.Droid.Helpers.UserInteractionsHelper;
using garderen.Helpers;
using Android.Views;
using Console = System.Console;
using Exception = System.Exception;
using garderen.Network;
using Object = Java.Lang.Object;

namespace garderen.Droid.Activities
{
    [Activity(Label = "AbpmBorsamInitializeActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize, WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
    public class AbpmBorsamInitializeActivity : AbpmBorsamBaseActivity, AdapterView.IOnItemSelectedListener
    {
        /// <summary>
        /// Holds the three presets; selecting one sets mCurrentSetting and overwrites the pressure
        /// and interval boxes.
        /// </summary>
        protected Spinner mPreconfiguredSettingsSpinner;
        protected EditText mInitialPressureEditBox;
        protected EditText mDayStartEditBox;
        protected EditText mDayEndEditBox;
        protected EditText mDayIntervalEditBox;
        protected EditText mNightStartEditBox;
        protected EditText mNightEndEditBox;
        protected EditText mNightIntervalEditBox;
        protected EditText mMaxInflatedPressureEditBox;

        protected CheckBox mDayAlarmDisabledCheckBox;
        protected CheckBox mNightAlarmDisabledCheckBox;
        protected CheckBox mDayKeyboardDisabledCheckBox;
        protected CheckBox mNightKeyboardDisabledCheckBox;
        protected CheckBox mDayScreenDisabledCheckBox;
        protected CheckBox mNightScreenDisabledCheckBox;
        protected CheckBox mStartMeasureIn5MinutesCheckBox;
        protected Button mResetConfigButton;
        protected Button mStartButton;

        /// <summary>
        /// Set only by OnItemSelected and read by UpdatePreconfiguredSettings, which needs it to be
        /// non-null before it runs.
        /// </summary>
        protected ConfigurationSetting mCurrentSetting;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AbpmBorsamInitializeActivity);

            try
            {
                Initialize(GetString(Resource.String.abpm_holter), HomeButtonStyles.Back);

                mInitialPressureEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_initial_pressure);

                mDayStartEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_day_start);
                // The default is set before the TextChanged handler is attached. The handler reads
                // mNightEndEditBox, which is still unassigned at this point.
                mDayStartEditBox.Text = $"07:00";
                mDayStartEditBox.ShowTimePickerOnClick();
                // Keeps the night end equal to the day start, so the night period is always the
                // complement of the day period.
                mDayStartEditBox.TextChanged += (sender, e) =>
                {
                    mNightEndEditBox.Text = mDayStartEditBox.Text;
                };

                mDayEndEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_day_end);
                mDayEndEditBox.Text = $"22:00";
                mDayEndEditBox.ShowTimePickerOnClick();
                mDayEndEditBox.TextChanged += (sender, e) =>
                {
                    // Keeps the night start equal to the day end. For example, a day of
                    // 07:00–22:00 gives a night of 22:00–07:00.
                    mNightStartEditBox.Text = mDayEndEditBox.Text;
                };

                mDayIntervalEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_day_interval);

                mNightStartEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_night_start);
                mNightStartEditBox.Text = $"22:00";

                mNightEndEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_night_end);
                mNightEndEditBox.Text = $"07:00";

                mNightIntervalEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_night_interval);

                mMaxInflatedPressureEditBox = FindViewById<EditText>(Resource.Id.abpm_holter_max_inflated_pressure);

                mPreconfiguredSettingsSpinner = FindViewById<Spinner>(Resource.Id.abpm_holter_configuration_spinner);
                // ArrayAdapter shows each item through ToString, so the spinner lists the preset
                // names. The items derive from Java.Lang.Object, so OnItemSelected can cast them
                // back.
                var dataAdapter = new ArrayAdapter(this, Resource.Layout.support_simple_spinner_dropdown_item,
                    new[]
                    {
                        new ConfigurationSetting()
                        {
                            Id = 1,
                            Name = GetString(Resource.String.adult),
                            Config = Constants.ABPM_HOLTER_ADULT_CONFIG
                        },
                        new ConfigurationSetting()
                        {
                            Id = 2,
                            Name = GetString(Resource.String.obese),
                            Config = Constants.ABPM_HOLTER_OBESE_CONFIG
                        },
                        new ConfigurationSetting()
                        {
                            Id = 3,
                            Name = GetString(Resource.String.pediatric),
                            Config = Constants.ABPM_HOLTER_PEDIATRIC_CONFIG
                        }
                    });
                mPreconfiguredSettingsSpinner.Adapter = dataAdapter;
                // This activity receives the selection events itself through its
                // IOnItemSelectedListener implementation.
                mPreconfiguredSettingsSpinner.OnItemSelectedListener = this;

                mDayAlarmDisabledCheckBox = FindViewById<CheckBox>(Resource.Id.abpm_holter_day_alarm_disabled);
                mNightAlarmDisabledCheckBox = FindViewById<CheckBox>(Resource.Id.abpm_holter_night_alarm_disabled);
                mDayKeyboardDisabledCheckBox = FindViewById<CheckBox>(Resource.Id.abpm_holter_day_keyboard_disabled);
                mNightKeyboardDisabledCheckBox = FindViewById<CheckBox>(Resource.Id.abpm_holter_night_keyboard_disabled);
                mDayScreenDisabledCheckBox = FindViewById<CheckBox>(Resource.Id.abpm_holter_day_screen_disabled);
                mNightScreenDisabledCheckBox = FindViewById<CheckBox>(Resource.Id.abpm_holter_night_screen_disabled);
                mStartMeasureIn5MinutesCheckBox =
                    FindViewById<CheckBox>(Resource.Id.abpm_holter_start_measure_in_5_minutes);

                mResetConfigButton = FindViewById<Button>(Resource.Id.abmp_holter_reset_confg_button);
                // Reset applies the selected preset again, discarding any edits to the initial
                // pressure, intervals and maximum inflation. Times and checkboxes are left as they
                // are.
                mResetConfigButton.Click += (sender, e) =>
                {
                    UpdatePreconfiguredSettings();
                };

                mStartButton = FindViewById<Button>(Resource.Id.abmp_holter_start_button);
                mStartButton.Click += (sender, e) =>
                {
                    // The task is not awaited, but InitializeAsync catches and handles its own
                    // exceptions and clears the loading state.
                    InitializeAsync();
                };
            }
            catch (Exception e)
            {
                ManageError(e);
            }
        }

        /// <summary>
        /// Programs the device only after the connection check and the check for a previous
        /// recording. Every failure lands in the single catch. The finally block always clears the
        /// loading indicator, including when the user dismisses the question.
        /// </summary>
        protected async Task InitializeAsync()
        {
            Logger.Info("Enter");
            SetLoading(true);

            try
            {
                await CheckUsb();

                //Check if previous is saved
                HolterPatientData data = await GetPatientDataFromDeviceAsync();

                // The saved-data prompt appears only when a doctor is logged in and the device
                // returns data with a non-empty Id. Otherwise programming starts at once.
                if (UserHelper.CurrentDoctor != null && data != null &&
                    !string.IsNullOrEmpty(data.Id))
                {
                    Logger.Warn("Previous ABPM Holter not saved!");

                    QuestionResult result = await ShowPreviousHolterNotSavedWarn(data.Id,
                        data.RecordingTime.ToString("dd/MM/yyyy HH:mm:ss"));

                    // Positive downloads the old recording and then programs the device. Negative
                    // programs it, leaving the old recording unsaved. Any other answer returns
                    // without programming.
                    switch (result)
                    {
                        case QuestionResult.Positive:
                            await DownloadAsync();
                            await DoInitializeAsync();
                            break;
                        case QuestionResult.Negative:
                            await DoInitializeAsync();
                            break;
                        default:
                            return;
                    }
                }
                else
                {
                    await DoInitializeAsync();
                }
            }
            catch (Exception ex)
            {
                // The result is always set to Canceled. The activity closes only for an
                // AbpmException whose type is not Cancelled, so a user cancel or any other
                // exception type leaves the form open.
                ManageAbpmException(ex, () =>
                {
                    SetResult(Result.Canceled);

                    if (ex is Utility.AbpmException abpmEx && abpmEx.ErrorType != Utility.AbpmException.Type.Cancelled)
                        Finish();
                });
            }
            finally
            {
                SetLoading(false);
            }
        }

        /// <summary>
        /// Sends the programming sequence in a fixed order on a worker thread. It opens with
        /// start-programming and closes with stop-programming, which gets 3000 instead of 500. An
        /// exception from any step stops the sequence and propagates to InitializeAsync, so success
        /// is reported only after every command has completed.
        /// </summary>
        private async Task DoInitializeAsync()
        {
            Logger.Info("Enter");
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();

            await Task.Run(async () =>
            {
                byte[] cmd = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_START_PROGRAMMING,
                    null);
                await ExecuteCommandAsync(cmd, true, 500);

                // The initial pressure box text goes to the protocol helper as a raw string.
                cmd = AbpmBorsamProtocolHelper.CreateSetInitialInflateCommand(mInitialPressureEditBox.Text);
                await ExecuteCommandAsync(cmd, true, 500);

                // Sets the device clock to the phone's current time.
                cmd = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_SET_CLOCK_TIME,
                    AbpmBorsamProtocolHelper.DateNowToBytes());
                await ExecuteCommandAsync(cmd, true, 500);

                cmd = CreateSetAutoParamCommand();
                await ExecuteCommandAsync(cmd, true, 500);

                cmd = CreateSetAutoParam2Command();
                await ExecuteCommandAsync(cmd, true, 500);

                cmd = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_RESET_CUSTOM_DATA,
                    null);
                await ExecuteCommandAsync(cmd, true, 500);

                cmd = AbpmBorsamProtocolHelper.CreateSetCustomDataCommand();
                await ExecuteCommandAsync(cmd, true, 500);

                cmd = AbpmBorsamProtocolHelper.CreateCommand(AbpmBorsamProtocolHelper.COMMAND_CODE_STOP_PROGRAMMING,
                    null);
                await ExecuteCommandAsync(cmd, true, 3000);
            });

            // Reached only when every command has completed without throwing.
            UIHelper.ShowToast(this, GetString(Resource.String.abpm_holter_programming_done));
            SetResult(Result.Ok);
            Finish();

            // The elapsed time is logged after Finish, and it covers the whole sequence, including
            // the thread switch.
            Logger.Debug("Elapsed time(ms): {0}", watch.ElapsedMilliseconds);
        }

        /// <summary>
        /// Builds the day and night schedules. The night window is taken from the day boxes in
        /// reverse, so the night start and end boxes are never read. For example, a day of
        /// 07:00–22:00 with its own interval gives a night of 22:00–07:00 with the night interval.
        /// </summary>
        private byte[] CreateSetAutoParamCommand()
        {
            HolterInterval interval = new HolterInterval();
            interval.SetTimeStart(mDayStartEditBox.Text);
            interval.SetTimeEnd(mDayEndEditBox.Text);
            interval.SetInterval(mDayIntervalEditBox.Text);

            HolterInterval nightSetting = new HolterInterval();
            nightSetting.SetTimeStart(mDayEndEditBox.Text);
            nightSetting.SetTimeEnd(mDayStartEditBox.Text);
            nightSetting.SetInterval(mNightIntervalEditBox.Text);

            return AbpmBorsamProtocolHelper.CreateSetAutoPara1Command(interval, nightSetting);
        }

        /// <summary>
        /// Combines the maximum inflation pressure, the normal ranges stored for two measurement
        /// types and the seven device flags. The range found for the first id fills the systolic
        /// limits, and the one for the second id fills the diastolic limits.
        /// </summary>
        private byte[] CreateSetAutoParam2Command()
        {
            RangeItem systolicRange =
                SharedData.GetNormalRangeItem(new MeasurementType() { Id = "491998cc-8b4f-4e84-8c51-1c2485fb1846" });
            RangeItem diastolicRange =
                SharedData.GetNormalRangeItem(new MeasurementType() { Id = "3d5837ed-5959-4f93-bcd5-7b767a313bb3" });

            // int.Parse throws a FormatException on empty or non-numeric text, which aborts
            // programming through InitializeAsync's catch. The (int) casts drop any fraction, so a
            // range maximum of 139.9 is sent as 139.
            HolterPressureParam param = new HolterPressureParam()
            {
                MaxInflated = int.Parse(mMaxInflatedPressureEditBox.Text),
                MaxDiastolic = (int)diastolicRange.Max,
                MinDiastolic = (int)diastolicRange.Min,
                MaxSystolic = (int)systolicRange.Max,
                MinSystolic = (int)systolicRange.Min
            };

            HolterDeviceParam deviceParam = new HolterDeviceParam()
            {
                DayAlarmDisabled = mDayAlarmDisabledCheckBox.Checked,
                NightAlarmDisabled = mNightAlarmDisabledCheckBox.Checked,
                DayKeyboardDisabled = mDayKeyboardDisabledCheckBox.Checked,
                NightKeyboardDisabled = mNightKeyboardDisabledCheckBox.Checked,
                DayScreenDisabled = mDayScreenDisabledCheckBox.Checked,
                NightScreenDisabled = mNightScreenDisabledCheckBox.Checked,
                StartMeasureInFiveMinutes = mStartMeasureIn5MinutesCheckBox.Checked
            };

            return AbpmBorsamProtocolHelper.CreateSetAutoPara2Command(param, deviceParam);
        }

        /// <summary>
        /// Casting through object turns the adapter's Java object back into the
        /// ConfigurationSetting that was put into the adapter.
        /// </summary>
        public void OnItemSelected(AdapterView parent, View view, int position, long id)
        {
            mCurrentSetting = (ConfigurationSetting)(object)parent.GetItemAtPosition(position);
            UpdatePreconfiguredSettings();
        }

        /// <summary>
        /// Copies the four numeric preset values into their edit boxes as text. Times and
        /// checkboxes stay unchanged.
        /// </summary>
        private void UpdatePreconfiguredSettings()
        {
            Logger.Info("Enter");
            Logger.Debug("Config: {0}", mCurrentSetting.Name);

            AbpmHolterPreconfiguredSetting config = mCurrentSetting.Config;
            mInitialPressureEditBox.Text = config.InitialPressure.ToString();
            mDayIntervalEditBox.Text = config.DayInterval.ToString();
            mNightIntervalEditBox.Text = config.NightInterval.ToString();
            mMaxInflatedPressureEditBox.Text = config.MaxInflatedPressure.ToString();
        }

        public void OnNothingSelected(AdapterView parent)
        {

        }
    }

    /// <summary>
    /// The spinner item type. Deriving from Java.Lang.Object lets it travel through the Java
    /// adapter, and ToString supplies the displayed label.
    /// </summary>
    public class ConfigurationSetting : Object
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public AbpmHolterPreconfiguredSetting Config { get; set; }
        public override string ToString()
        {
            return Name;
        }
    }
}
