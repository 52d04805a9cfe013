/*
 * Drives the app end to end against a test server: a recording is built from a synthetic beat,
 * handed to the review screen, uploaded, and then checked both in the server's store and in the My
 * recordings list. The helpers run in a set order. OpenMyRecordings starts the app and reaches the
 * list, Review puts an EcgData on EcgRealTimeHelper.Instance and opens EcgActivity, and Back
 * returns to the list. StoreEcg posts a recording straight over HTTP, so a test can start with one
 * already on the server. The offline test starts and stops its own ServerStandIn instead of using
 * the shared fixture, so it can take the server away while the app is running.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Server;
using Xunit;

namespace garderen.Tests
{
    /// <summary>Upload, the offline queue and My recordings, against the server stand-in.</summary>
    public class EcgRecordingsTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The class fixture shared by every test here. Its Store holds what the server has
        /// received and is locked whenever it is read, because requests write to it from other
        /// threads.
        /// </summary>
        readonly ServerFixture server;

        public EcgRecordingsTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Builds a 10 s two-lead recording: 5000 samples at 500 per second, with both leads the
        /// same array. At 75 bpm a beat lasts 60 × 500 / 75 = 400 samples, so 12.5 beats fit.
        /// Dividing Beat's counts by 1000 gives QRS peaks of 1.0.
        /// </summary>
        static double[][] Waves(int bpm)
        {
            var lead = Enumerable.Range(0, 5000).Select(i => EcgTests.Beat(i, bpm, 500) / 1000.0).ToArray();
            return new[] { lead, lead };
        }

        /// <summary>The "waveform" layout the server reads: lead after lead, little-endian doubles.</summary>
        static byte[] Bytes(double[][] waves) => waves.SelectMany(w => w).SelectMany(BitConverter.GetBytes).ToArray();

        /// <summary>Signs in with saved credentials, taps Start and waits for My recordings to load.</summary>
        static void OpenMyRecordings(string url, string user, string password, int count = 0)
        {
            // The credentials are saved in the before-launch action, so they are already stored
            // when the app starts.
            App.Start(url, () => UserHelper.SaveCredentials(user, password));
            // The progress bar going to Gone marks the end of the first load, before Start is
            // tapped.
            Assert.True(Host.WaitFor(() => App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));
            App.Tap(Resource.Id.ecg_home_start);
            // With count 0 the list is expected to be empty, which the screen reports with the
            // no-data toast rather than with rows. Otherwise the wait lasts until the adapter
            // holds exactly count items, for example 1 after StoreEcg has put one recording on the
            // server.
            Assert.True(Host.WaitFor(() => Host.Current is EcgMainActivity && (count == 0
                ? Host.Last<Toast>()?.Text == App.Text(Resource.String.no_data_available) : ListCount() == count)));
        }

        /// <summary>The recording screen hands its recording to the review screen.</summary>
        static void Review(int bpm)
        {
            // NumberOfSamples matches the wave length, and with 500 samples per second it makes
            // the review show 10 seconds.
            EcgRealTimeHelper.Instance.EcgData = new EcgData { NumberOfSignals = 2, SamplesPerSecond = 500, NumberOfSamples = 5000, Waves = Waves(bpm) };
            // The review is started with the real-time extra set to true, which is how it is
            // handed EcgRealTimeHelper.Instance.EcgData filled on the line above.
            Host.Current.StartActivity(new Intent(Host.Current, typeof(EcgActivity)).PutExtra(EcgActivity.INTENT_ECG_DATA_FROM_REAL_TIME_KEY, true));
            // The bpm text appears only once the review has measured the rate, so matching bpm
            // also shows the detector found the synthetic beats.
            Assert.True(Host.WaitFor(() => Host.Current is EcgActivity && App.View<TextView>(Resource.Id.ecg_bpm).Text == bpm.ToString()));
        }

        static void Back()
        {
            // The wait ensures that later steps run on EcgMainActivity again.
            Host.Current.OnBackPressed();
            Assert.True(Host.WaitFor(() => Host.Current is EcgMainActivity));
        }

        static View Listed(int position) => App.View<RecyclerView>(Resource.Id.ecg_measurements).BindItem(position).ItemView;

        /// <summary>
        /// The rate cell of a list row, compared with the bpm as text.
        /// </summary>
        static string Rate(View item) => item.FindViewById<TextView>(Resource.Id.measurement_subview_value).Text;

        static int ListCount() => App.View<RecyclerView>(Resource.Id.ecg_measurements).GetAdapter().ItemCount;

        /// <summary>
        /// Puts a recording on the server the way an upload does, using Basic authentication with
        /// the UTF-8 bytes of user:password in Base64. The form carries the raw waveform in the
        /// layout Bytes gives and the JSON metadata. No checksum is sent here, which is why only
        /// the app's own upload is checked for one.
        /// </summary>
        static void StoreEcg(string url, string user, string password, double[][] waves, int pulse)
        {
            using var http = new HttpClient();
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{user}:{password}")));
            var form = new MultipartFormDataContent
            {
                { new ByteArrayContent(Bytes(waves)), "waveform", "waveform" },
                { new StringContent($"{{\"numberOfSignals\":{waves.Length},\"samplesPerSecond\":500,\"pulse\":{pulse}}}"), "ecgmetadata" },
            };
            // .Result blocks until the response arrives, and any non-success status fails the test
            // before the app starts.
            Assert.True(http.PostAsync(url + "measurements/save-ecg-waveform-and-data", form).Result.IsSuccessStatusCode);
        }

        [Theory]
        [InlineData("patient", "patient", false)]
        [InlineData("anna.rossini", "anna", true)]
        public void AnUploadedRecordingIsListedInMyRecordingsWithItsRate(string user, string password, bool alreadyOnServer)
        {
            // In the second case the same 75 bpm waveform is stored first, so the app's upload of
            // it meets an existing copy and is answered with the already-saved error.
            if (alreadyOnServer)
                StoreEcg(server.Url, user, password, Waves(75), 75);
            OpenMyRecordings(server.Url, user, password, alreadyOnServer ? 1 : 0);
            Review(75);

            App.Tap(Resource.Id.ecg_upload_button);

            // The outcome may be reported by a dialog or by a toast, so either one with the
            // expected text ends the wait.
            var message = alreadyOnServer ? App.Text(Resource.String.ecg_already_saved_error) : App.Text(Resource.String.usb_upload_success);
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == message || Host.Last<Toast>()?.Text == message));
            // The upload button is hidden after either outcome.
            Assert.Equal(ViewStates.Gone, App.View<Button>(Resource.Id.ecg_upload_button).Visibility);
            EcgUpload upload;
            // Single also shows that the duplicate was not stored: in the second case the one
            // upload for the patient is the copy StoreEcg made.
            lock (server.Store)
                upload = server.Store.EcgUploads.Single(u => u.PatientId == UserHelper.CurrentUser.Id);
            Assert.Equal(Bytes(Waves(75)), upload.Waveform);
            if (!alreadyOnServer)
            {
                // The metadata fields are JSON nodes cast to the expected types, and pulse is
                // compared as decimal 75.
                Assert.Equal((2, 500, 75m), ((int)upload.Metadata["numberOfSignals"], (int)upload.Metadata["samplesPerSecond"], (decimal)upload.Metadata["pulse"]));
                // The checksum must be the CRC-32 of the exact waveform bytes received, compared
                // as a long.
                Assert.Equal(Crc32Helper.Crc32(upload.Waveform), (long)upload.Metadata["checksum"]);
            }
            Back();
            // The pull reloads the list from the server, which must now hold exactly one recording
            // with the rate 75.
            App.View<SwipeRefreshLayout>(Resource.Id.ecg_refresher).PullToRefresh();
            Assert.True(Host.WaitFor(() => ListCount() == 1));
            Assert.Equal("75", Rate(Listed(0)));
        }

        [Fact]
        public void WithTheServerDownARecordingIsQueuedAndSentOnRefresh()
        {
            // This test uses its own server rather than the shared one, so it can stop the server
            // while the app is open and start it again at the same address.
            Microsoft.AspNetCore.Builder.WebApplication own = null;
            // The server starts on a pool thread while the test polls for it for up to 10 s, so
            // the start-up does not run on the app's thread.
            Task.Run(async () => own = await ServerStandIn.StartAsync());
            Assert.True(SpinWait.SpinUntil(() => own != null, 10000));
            // The bound address is kept so the restarted server listens where the app, which still
            // holds the old base URL, will connect.
            var address = own.Urls.First();
            OpenMyRecordings(ServerStandIn.BaseUrl(own), "patient", "patient");
            // Disposing stops the server, and the wait lets the stop finish before the upload,
            // which then fails and is queued.
            var stopping = own.DisposeAsync().AsTask();
            Assert.True(Host.WaitFor(() => stopping.IsCompleted));
            Review(60);

            App.Tap(Resource.Id.ecg_upload_button);

            Assert.True(Host.WaitFor(() => Host.Last<Toast>()?.Text == App.Text(Resource.String.ecg_saved_locally)));
            Assert.Equal(ViewStates.Gone, App.View<Button>(Resource.Id.ecg_upload_button).Visibility);
            Back();
            // The field is cleared so the spin-wait below waits for the new instance instead of
            // passing at once on the stopped one.
            own = null;
            Task.Run(async () => own = await ServerStandIn.StartAsync(address));
            Assert.True(SpinWait.SpinUntil(() => own != null, 10000));
            App.View<SwipeRefreshLayout>(Resource.Id.ecg_refresher).PullToRefresh();
            // On refresh the app finds the queued recording and asks whether to send it. Meanwhile
            // the recording is listed once, with its cloud icon visible.
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(Resource.String.measurements_to_save_question)));
            Assert.Equal(1, ListCount());
            Assert.Equal(ViewStates.Visible, Listed(0).FindViewById<ImageView>(Resource.Id.measurement_icon_cloud).Visibility);

            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

            var store = ServerStandIn.GetStore(own);
            // The restarted server has its own store, separate from the fixture's, so the count
            // starts at zero and must reach one.
            Assert.True(Host.WaitFor(() => { lock (store) return store.EcgUploads.Count == 1; }));
            // After sending, the list reloads to one row whose cloud icon is gone, and the offline
            // queue for the ECG category must be empty.
            Assert.True(Host.WaitFor(() => ListCount() == 1 && Listed(0).FindViewById<ImageView>(Resource.Id.measurement_icon_cloud).Visibility == ViewStates.Gone));
            Assert.Equal("60", Rate(Listed(0)));
            Assert.Empty(OfflineHelper.GetMeasurementsToSaveByCategory(new MeasurementCategory { Id = Store.EcgCategoryId }));
            // The server is stopped again so it does not outlive the test.
            stopping = own.DisposeAsync().AsTask();
            Assert.True(Host.WaitFor(() => stopping.IsCompleted));
        }

        [Fact]
        public void AStoredRecordingOpensFromTheListMarkedUploaded()
        {
            // The stored pulse of 64 differs from the 60 bpm of the waveform, so the review must
            // show the stored value and not a rate measured again from the trace.
            StoreEcg(server.Url, "luca.bianchi", "luca", Waves(60), 64);
            OpenMyRecordings(server.Url, "luca.bianchi", "luca", 1);

            Listed(0).PerformClick();

            // 5000 samples at 500 per second give the 10 s duration. The upload button stays
            // hidden for a recording opened from the list.
            Assert.True(Host.WaitFor(() => Host.Current is EcgActivity && App.View<TextView>(Resource.Id.ecg_duration).Text == $"10 {App.Text(Resource.String.seconds)}"));
            Assert.Equal("64", App.View<TextView>(Resource.Id.ecg_bpm).Text);
            Assert.Equal(ViewStates.Gone, App.View<Button>(Resource.Id.ecg_upload_button).Visibility);
        }
    }
}
