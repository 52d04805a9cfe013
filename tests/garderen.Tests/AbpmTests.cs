/*
 * Tests that drive the app's ABPM screens against the shared ServerFixture, using simulated
 * LanvaRen (type A) and Borsam (type B) recorders. Each UI test signs in through OpenAbpmHome,
 * attaches a recorder, then checks either what was programmed onto the recorder or what reached
 * server.Store.AbpmUploads. Upload checks count the uploads first and then look only at those
 * added after that count. The last three theories call AbpmBorsamProtocolHelper directly to check
 * frame building, reply acceptance and BCD time parsing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.Devices;
using Android.Support.Design.Widget;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Helpers;
using Xunit;

namespace garderen.Tests
{
    public class AbpmTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Id the Borsam recorder reports when attached; the theory at 492 repeats it as a hex
        /// string for its different-patient case.
        /// </summary>
        static readonly byte[] BorsamId = Convert.FromHexString("4142585F4142504D5F01082E");
        static readonly DateTime Morning = new DateTime(2024, 3, 1, 8, 15, 0);
        /// <summary>
        /// The fixture is shared by every test in the class, so its Store keeps uploads from
        /// earlier tests.
        /// </summary>
        readonly ServerFixture server;

        public AbpmTests(ServerFixture server) { this.server = server; }

        /// <summary>Signs the patient in (or a doctor, who picks Anna Rossini), then opens the ABPM item of the patient's menu.</summary>
        void OpenAbpmHome(AbpmTypes type, bool doctor = false)
        {
            if (doctor)
            {
                DoctorTests.SignInDoctor(server.Url);
                DoctorTests.SearchByName("Rossini", "Anna");
                DoctorTests.Results().BindItem(0).ItemView.PerformClick();
                // Waits until the patient's screen has finished loading (progress bar gone), so
                // the menu used below belongs to the chosen patient.
                Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity && App.View<ProgressBar>(Resource.Id.progressBar).Visibility == Android.Views.ViewStates.Gone));
            }
            else
                MeasurementTests.SignIn(server.Url, "patient", "patient");
            // The preference picks the recorder family that the ABPM screens work with, so it is
            // set before the ABPM screen opens.
            UserPreferences.Instance.AbpmTypes = type;
            // The nav item is chosen by the ABPM category's position among the visible categories,
            // so this relies on the menu listing them in that order.
            var abpm = UserPreferences.Instance.GetVisibleMeasurementCategories().FindIndex(c => c.Code == "ABPM");
            App.View<NavigationView>(Resource.Id.nav_view).SelectItem(abpm);
            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity));
        }

        /// <summary>Taps Download and confirms the wake-up time the app offers.</summary>
        static void Download()
        {
            App.Tap(Resource.Id.abpm_home_download_holter_button);
            // Accepts the wake-up time the app offers in its dialog; the download goes on only
            // after this.
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
        }

        /// <summary>
        /// Api.HandleAsync changes the Store while holding a lock on it, so the uploads are copied
        /// under the same lock. skip gives only the uploads added after an earlier count.
        /// </summary>
        JsonObject[] Uploads(int skip) { lock (server.Store) return server.Store.AbpmUploads.Skip(skip).ToArray(); }

        /// <summary>
        /// Turns an upload into (sequence, systolic, diastolic, heart rate) tuples in the order
        /// they were sent, so whole sequences can be compared.
        /// </summary>
        static (int, int, int, int)[] Values(JsonObject upload) => upload["abpmHolterValue"]["abpmHolterMeasurements"].AsArray()
            .Select(m => ((int)m["sequenceNumber"], (int)m["systolic"], (int)m["diastolic"], (int)m["heartRate"])).ToArray();

        [Fact]
        public void ProgrammingALanvaRenRecorderLeavesThePatientAndTheScheduleOnIt()
        {
            OpenAbpmHome(AbpmTypes.A);
            var recorder = LanvaRenRecorder.Attach();

            App.Tap(Resource.Id.abpm_home_configure_holter_button);
            Assert.IsType<AbpmLanvaRenInitializeActivity>(Host.Current);
            App.View<CheckBox>(Resource.Id.silence_mode_check_box).PerformClick();
            App.View<EditText>(Resource.Id.day_time_start).Text = "07:30";
            App.Tap(Resource.Id.start_button);

            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity));
            Assert.Equal(App.Text(Resource.String.abpm_holter_programming_done), Host.Last<Toast>().Text);
            var info = recorder.SystemInfo;
            // The app splits the patient id over three recorder fields; joining them must give the
            // id back whole.
            Assert.Equal(UserHelper.CurrentUser.Id, info["PatientName"] + info["PatientID"] + info["BedID"]);
            // Values are compared key by key in the order listed. "True" comes from the silence
            // checkbox clicked above, and "07:30" is the day start typed in.
            Assert.Equal(new[] { "0", "15", "450", "1320", "True", "72", "175" },
                new[] { "SampleMode", "SampleInterval", "DayTimeStart", "DayTimeEnd", "Silence", "Weight", "Height" }.Select(k => info[k]));
        }

        [Theory]
        [InlineData(Resource.Id.mode_auto_radio_button, 3, 5, "1", "0,20,0,60")]
        [InlineData(Resource.Id.mode_sleep_radio_button, 1, 6, "2", "0,10,0,120")]
        public void LanvaRenDayAndNightIntervalsReachTheRecorder(int mode, int dayPosition, int nightPosition, string sampleMode, string sampleConfig)
        {
            OpenAbpmHome(AbpmTypes.A);
            var recorder = LanvaRenRecorder.Attach();
            App.Tap(Resource.Id.abpm_home_configure_holter_button);

            App.View<RadioButton>(mode).PerformClick();
            App.View<Spinner>(Resource.Id.day_interval_spinner).SetSelection(dayPosition);
            App.View<Spinner>(Resource.Id.night_interval_spinner).SetSelection(nightPosition);
            App.Tap(Resource.Id.start_button);

            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity));
            // Each theory row pairs a mode button and two spinner positions with the SampleMode
            // and SampleConfig the recorder must receive.
            Assert.Equal((sampleMode, sampleConfig), (recorder.SystemInfo["SampleMode"], recorder.SystemInfo["SampleConfig"]));
        }

        [Fact]
        public void DownloadingALanvaRenRecorderUploadsItsReadingsAndResetsIt()
        {
            OpenAbpmHome(AbpmTypes.A);
            var recorder = LanvaRenRecorder.Attach();
            var id = UserHelper.CurrentUser.Id;
            // The id is split at characters 12 and 24, mirroring the three-field layout checked at
            // 412, so the recorder looks programmed for this patient.
            recorder.SystemInfo["PatientName"] = id[..12];
            recorder.SystemInfo["PatientID"] = id[12..24];
            recorder.SystemInfo["BedID"] = id[24..];
            recorder.SystemInfo["InitTime"] = "2024-03-01 08:00:00";
            recorder.Readings.AddRange(new[] { new LanvaRenReading(121, 81, 70, Morning), new LanvaRenReading(132, 85, 74, Morning.AddMinutes(15)), new LanvaRenReading(118, 77, 66, Morning.AddMinutes(30)) });
            // Counted before downloading so that Assert.Single sees only this download's upload.
            var before = Uploads(0).Length;

            Download();

            // An empty reading list shows the app reset the recorder after uploading.
            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity && recorder.Readings.Count == 0));
            var upload = Assert.Single(Uploads(before));
            Assert.Equal(id, (string)upload["patientId"]);
            Assert.Equal(new[] { (1, 121, 81, 70), (2, 132, 85, 74), (3, 118, 77, 66) }, Values(upload));
        }

        [Fact]
        public void ABorsamRecorderIsProgrammedWithThePresetScheduleLimitsAndPatientThenDownloaded()
        {
            OpenAbpmHome(AbpmTypes.B);
            var recorder = BorsamRecorder.Attach(BorsamId);
            // Another ABPM screen connects and closes first: the recorder holds another patient.
            recorder.PatientJson = "{\"Id\":\"another-patient\"}";
            // The recorder holds another patient, so Download must stop at the different-patient
            // dialog. Negative dismisses it without uploading.
            Download();
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(Resource.String.abpm_holter_different_patient), 30000));
            Host.Last<Dialog>().PressButton(DialogButtonType.Negative);
            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity));

            App.Tap(Resource.Id.abpm_home_configure_holter_button);
            Assert.IsType<AbpmBorsamInitializeActivity>(Host.Current);
            App.Tap(Resource.Id.abmp_holter_start_button);

            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity, 30000));
            Assert.Equal(App.Text(Resource.String.abpm_holter_programming_done), Host.Last<Toast>().Text);
            // Adult preset: 160 mmHg first, 260 at most, every 15 min from 07:00 to 22:00 and 30 min at night.
            Assert.Equal(new byte[] { 160, 0 }, recorder.Received[0x60]);
            Assert.Equal(Convert.FromHexString("070022000F00220007001E00"), recorder.AutoPara1.Take(12));
            // Then the normal ranges: systolic 139/90, diastolic 89/60.
            Assert.Equal(Convert.FromHexString("04018B005A0059003C0000000000"), recorder.Received[0x62]);
            // After programming, the recorder must carry the signed-in patient's id in its patient
            // JSON.
            Assert.Equal(UserHelper.CurrentUser.Id, recorder.PatientJson.FromJson<HolterPatientData>().Id);

            recorder.Readings.AddRange(new[] { new BorsamReading(Morning, 121, 81, 70), new BorsamReading(Morning.AddMinutes(15), 132, 85, 74), new BorsamReading(Morning.AddMinutes(30), 118, 77, 66) });
            var before = Uploads(0).Length;

            Download();

            // A null PatientJson shows the recorder was cleared after the upload.
            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity && recorder.PatientJson == null, 30000));
            var upload = Assert.Single(Uploads(before));
            Assert.Equal(UserHelper.CurrentUser.Id, (string)upload["patientId"]);
            Assert.Equal(new[] { (1, 121, 81, 70), (2, 132, 85, 74), (3, 118, 77, 66) }, Values(upload));
        }

        [Theory]
        [InlineData(AbpmTypes.A, null, Resource.String.abpm_holter_device_not_connected)]
        [InlineData(AbpmTypes.B, null, Resource.String.abpm_holter_device_not_connected)]
        [InlineData(AbpmTypes.B, "4142585F4142504D5F01082E", Resource.String.abpm_holter_different_patient)]
        [InlineData(AbpmTypes.B, "4142585F4142504D5F01092E", Resource.String.device_not_authorized)]
        // The user refuses the app access to the recorder.
        [InlineData(AbpmTypes.A, "", Resource.String.device_not_authorized, false)]
        [InlineData(AbpmTypes.B, "4142585F4142504D5F01082E", Resource.String.device_not_authorized, false)]
        public void DownloadingWithoutThePatientsRecorderShowsTheCodesMessage(AbpmTypes type, string recorderId, int message, bool access = true)
        {
            OpenAbpmHome(type);
            // A null recorderId attaches nothing, which gives the not-connected message for both
            // types.
            if (type == AbpmTypes.A && recorderId != null)
                LanvaRenRecorder.Attach().Usb.GrantPermission = access;
            else if (recorderId != null)
            {
                var recorder = BorsamRecorder.Attach(Convert.FromHexString(recorderId));
                // Every attached Borsam recorder holds another patient, so only the recorder id
                // and the USB permission decide which message appears.
                recorder.PatientJson = "{\"Id\":\"another-patient\"}";
                recorder.Usb.GrantPermission = access;
            }
            var before = Uploads(0).Length;

            Download();

            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(message), 30000));
            Host.Last<Dialog>().PressButton(DialogButtonType.Negative);
            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity));
            // None of these failures may send an upload.
            Assert.Empty(Uploads(before));
        }

        [Fact]
        public void ADoctorSavesAnotherPatientsRecordingAtTheWakeUpTimeAskedBeforeTheRecorderIsCleared()
        {
            OpenAbpmHome(AbpmTypes.B, doctor: true);
            var recorder = BorsamRecorder.Attach(BorsamId);
            var mario = "74d1b927-9cee-4ad3-a93b-4552f077f384";
            recorder.PatientJson = "{\"Id\":\"" + mario + "\"}";
            recorder.Readings.AddRange(new[] { new BorsamReading(Morning, 121, 81, 70), new BorsamReading(Morning.AddMinutes(15), 132, 85, 74) });
            var before = Uploads(0).Length;

            Download();
            // StartsWith is used because the dialog adds more text after the fixed string.
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message?.StartsWith(App.Text(Resource.String.abpm_save_different_patient)) == true, 30000));
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(Resource.String.insert_wakeup_time), 30000));

            // Until the time is given and the recording saved, the recorder keeps it.
            Host.RunFor(2000);
            Assert.Equal(mario, recorder.PatientJson.FromJson<HolterPatientData>().Id);
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

            Assert.True(Host.WaitFor(() => Host.Current is AbpmHomeActivity && recorder.PatientJson == null, 30000));
            var upload = Assert.Single(Uploads(before));
            Assert.Equal(mario, (string)upload["patientId"]);
            Assert.Equal(new[] { (1, 121, 81, 70), (2, 132, 85, 74) }, Values(upload));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(4)]
        [InlineData(300)]
        public void BorsamCommandFrameLengthCountsStartLengthCodeAndCheckBytes(int dataLength)
        {
            App.Start();
            // Zero length passes null rather than an empty array, so the no-data path is also
            // covered.
            var frame = AbpmBorsamProtocolHelper.CreateCommand(0x65, dataLength == 0 ? null : Enumerable.Repeat((byte)0xAB, dataLength).ToArray());

            // Five bytes of framing around the data: with 300 data bytes the frame is 305, more
            // than one byte can hold, hence the two-byte length read at 557.
            Assert.Equal(5 + dataLength, frame.Length);
            // Byte 0 is 0x23, bytes 1–2 are read with BitConverter as the total length, and byte 3
            // is the command code.
            Assert.Equal((0x23, 5 + dataLength, 0x65), (frame[0], (int)BitConverter.ToUInt16(frame, 1), frame[3]));
            // The check byte is chosen so that all bytes of the frame add up to a multiple of 256.
            Assert.Equal(0, frame.Sum(b => b) % 256);
        }

        [Theory]
        [InlineData("230600B044E3", true)]
        [InlineData("230600B045E2", false)]
        [InlineData("230600B044E4", false)]
        [InlineData("", false)]
        public void BorsamReplyIsAcceptedWhenItSumsToZeroAndEndsWithTheDMarker(string reply, bool accepted)
        {
            App.Start();
            var bytes = Convert.FromHexString(reply);

            // For the empty reply, && stops after IsPacketComplete, so bytes[^2] (which would
            // throw on an empty array) is read only when that returns true.
            Assert.Equal(accepted, AbpmBorsamProtocolHelper.IsPacketComplete(bytes) && AbpmBorsamProtocolHelper.IsResponseCodeOk(bytes[^2]));
        }

        [Theory]
        [InlineData("240301130509", "2024-03-01 13:05:09")]
        [InlineData("991231235959", "1999-12-31 23:59:59")]
        [InlineData("240301240000", null)]
        [InlineData("2403011A0000", null)]
        public void BorsamRecordTimesAreReadAsBcdDigits(string bytes, string expected)
        {
            var value = Convert.FromHexString(bytes);

            if (expected == null)
                Assert.Throws<FormatException>(() => AbpmBorsamProtocolHelper.BytesToDateTime(value));
            else
                Assert.Equal(DateTime.Parse(expected, CultureInfo.InvariantCulture), AbpmBorsamProtocolHelper.BytesToDateTime(value));
        }
    }
}
