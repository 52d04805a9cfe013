/*
 * Tests ECG export end to end. A signed-in patient records twelve leads through a simulated USB
 * dongle and reaches the review screen; the test then exports as PDF or SCP and checks the file
 * registered with the download manager. PDF text is read with the external pdftotext program,
 * whose form feeds mark page ends, so counting them gives the page count. EcgPdfRulesTests calls
 * EcgPdfHelper directly on generated data to check how leads and seconds are split into pages.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Devices;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Helpers;
using garderen.Droid.Service;
using garderen.Helpers;
using Xunit;
using static garderen.Tests.EcgTests;

namespace garderen.Tests
{
    public class EcgExportTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public EcgExportTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Each completed download is read as a tuple whose Path leads to the written file.
        /// </summary>
        static IReadOnlyList<(long Id, string Title, string Description, string MimeType, string Path, long Length)> Downloads =>
            DownloadManager.FromContext(Android.App.Application.Context).CompletedDownloads;

        /// <summary>Mario Rossi, signed in, records 12 s of twelve leads at 60 bpm live and reaches the review.</summary>
        void RecordTwelveLeads()
        {
            App.Start(server.Url, () =>
            {
                // Credentials saved before launch make the app sign in as the patient at startup.
                UserHelper.SaveCredentials("patient", "patient");
                UserPreferences.Instance.EcgTypes = EcgTypes.Usb;
                UserPreferences.Instance.EcgShowRealTime = Enable.Yes;
            });
            // The attached device uses the vendor and product ids of the 12-lead dongle, so the
            // app picks it up as an ECG source.
            var dongle = UsbHost.Attach(EcgDongleBase.mVENDOR_ID, EcgDongleBase.mP12LEAD_PRODUCT_ID);
            Assert.True(Host.WaitFor(() => App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));
            App.Tap(Resource.Id.ecg_home_start);
            Assert.True(Host.WaitFor(() => Host.Current is EcgMainActivity && UserHelper.CurrentUser != null));
            App.Tap(Resource.Id.ecg_startMeasurement);

            Assert.True(Host.WaitFor(() => Host.Current is EcgRealTimeUsbActivity
                && App.View<Button>(Resource.Id.start_record_button).Visibility == ViewStates.Visible, 10000));
            App.Tap(Resource.Id.start_record_button);
            // The calibration packet is queued before any samples.
            dongle.Queue(TwelveLeadCalibration(200, 1, 0));
            // Three instants go in each packet, so 12000 instants make 4000 packets; the sequence
            // byte wraps after 255.
            for (int i = 0; i < 12000; i += 3)
                dongle.Queue(TwelveLeadEcg((byte)(i / 3 + 1), k => Beat(i + k, 60)));
            var stop = App.View<Button>(Resource.Id.stop_record_button);
            // The long timeouts leave room for the recording to play through and be analysed.
            Assert.True(Host.WaitFor(() => stop.Visibility == ViewStates.Visible, 15000));
            App.Tap(Resource.Id.stop_record_button);
            Assert.True(Host.WaitFor(() => Host.Current is EcgActivity && App.View<TextView>(Resource.Id.ecg_bpm).Text == "60", 20000));
        }

        /// <summary>Taps Export and answers the format question (PDF is the positive button, SCP the negative).</summary>
        static void Export(DialogButtonType format)
        {
            App.View<Button>(Resource.Id.ecg_export_button).PerformClick();
            Assert.Equal(App.Text(Resource.String.question_ecg_export_format), Host.Last<Dialog>().Message);
            Host.Last<Dialog>().PressButton(format);
        }

        internal static string PdfText(string path)
        {
            // Passing "-" makes pdftotext write the text to standard output.
            var start = new ProcessStartInfo("pdftotext") { RedirectStandardOutput = true };
            start.ArgumentList.Add(path);
            start.ArgumentList.Add("-");
            using (var process = Process.Start(start))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot keep the
                // process from exiting.
                var text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        [Fact]
        public void PdfExportWritesTwoPagesOfSixLeadsPerTenSecondsWithThePatientAndRate()
        {
            RecordTwelveLeads();
            Export(DialogButtonType.Positive);

            Assert.True(Host.WaitFor(() => Downloads.Count == 1 && !EcgPdfExportService.IsRunning));
            var text = PdfText(Downloads.Single().Path);
            // Worked: 12 seconds make two ten-second slices, and twelve leads at six per page make
            // two pages per slice, so 4 pages and 4 form feeds.
            Assert.Equal(4, text.Count(c => c == '\f'));
            Assert.Contains("Mario Rossi", text);
            Assert.Contains("60 bpm", text);
            Assert.Contains("Page 4 of 4", text);
            // One progress notification reached 4 of 4, and none is still active at the end.
            Assert.Contains(Host.Shown.OfType<Notification>(), n => n.ProgressMax == 4 && n.Progress == 4);
            Assert.Empty(NotificationManager.FromContext(Android.App.Application.Context).Active);
            Assert.Contains(App.Text(Resource.String.ecg_export_check_notification_center), Host.Shown.OfType<Toast>().Select(t => t.Text));
        }

        [Fact]
        public void ScpExportWritesThePatientAndEveryLeadsSamples()
        {
            RecordTwelveLeads();
            Export(DialogButtonType.Negative);

            Assert.True(Host.WaitFor(() => Downloads.Count == 1));
            Assert.Equal("application/octet-stream", Downloads.Single().MimeType);
            var lines = File.ReadAllLines(Downloads.Single().Path);
            // Assert.Subset checks that every expected header line appears in the file.
            Assert.Subset(lines.ToHashSet(), new HashSet<string> { "PatientID=74d1b927-9cee-4ad3-a93b-4552f077f384", "FirstName=Mario",
                "LastName=Rossi", "Gender=Male", "BirthDate=1970-05-12", "Height=175 Centimeters", "Weight=72 Kilogram", "AVM=0.001", "NrLeads=12" });
            // Each lead line is split on ';', with the lead name in field 0 and its
            // comma-separated samples in field 3.
            var leads = lines.Where(l => l.StartsWith("Lead=")).Select(l => l.Substring(5).Split(';')).ToList();
            Assert.Equal(Constants.LEAD_NAMES, leads.Select(l => l[0]));
            Assert.All(leads, l => Assert.Equal(12000, l[3].Split(',').Length));
            // Every lead holds all 12000 recorded instants, and the largest sample of the second
            // lead is 1000.
            Assert.Equal(1000, leads[1][3].Split(',').Max(short.Parse));
        }

        [Fact]
        public void ASecondPdfExportWhileOneRunsSaysItIsAlreadyStarted()
        {
            RecordTwelveLeads();
            Export(DialogButtonType.Positive);
            // The second tap comes while the first export is still running.
            Export(DialogButtonType.Positive);

            Assert.True(Host.WaitFor(() => Downloads.Count == 1 && !EcgPdfExportService.IsRunning));
            Assert.Contains(App.Text(Resource.String.ecg_export_already_started), Host.Shown.OfType<Toast>().Select(t => t.Text));
            // Only one file is written despite the two taps.
            Assert.Single(Downloads);
        }
    }

    public class EcgPdfRulesTests
    {
        /// <summary>
        /// The app is started before each case so Host.Current and the data directory exist.
        /// </summary>
        public EcgPdfRulesTests() => App.Start();

        /// <summary>
        /// Worked: 6 leads over 10.4 s give 5200 samples, two slices of one page each, with no
        /// reports; 6 leads over 10 s give one slice page plus the reports page; both make 2 pages.
        /// </summary>
        [Theory]
        [InlineData(6, 10.4, false, 2)]
        [InlineData(6, 10, true, 2)]
        public void PdfPagesAreTenSecondSlicesOfUpToSixLeadsThenTheReports(int leads, double seconds, bool withReports, int pages)
        {
            // The cast truncates, so 10.4 × 500 becomes 5200.
            int samples = (int)(seconds * 500);
            var lead = Enumerable.Range(0, samples).Select(i => Beat(i, 60, 500) / 1000.0).ToArray();
            var data = new EcgData { NumberOfSignals = leads, SamplesPerSecond = 500, NumberOfSamples = samples, Waves = Enumerable.Repeat(lead, leads).ToArray() };
            var measurement = new Measurement
            {
                Date = new System.DateTime(2024, 3, 5, 14, 30, 0),
                Patient = new User { FirstName = "Anna", LastName = "Rossini" },
                MedicalReports = new List<MedicalReport> { new MedicalReport { Notes = "Sinus rhythm", Doctor = new User { LastName = "Bianchi" } } }
            };
            var path = Path.Combine(Host.DataDir, "ecg.pdf");

            var export = new EcgPdfHelper(Host.Current, measurement, data, Constants.DefaultEcgSettings, withReports, 60).DoExport(path);

            // DoExport returns a task; the test also waits for the download to be registered,
            // which happens after the file is written.
            Assert.True(Host.WaitFor(() => export.IsCompleted && DownloadManager.FromContext(Host.Current).CompletedDownloads.Count == 1));
            var text = EcgExportTests.PdfText(path);
            Assert.Equal(pages, text.Count(c => c == '\f'));
            // The report notes appear in the PDF only when reports are asked for.
            Assert.Equal(withReports, text.Contains("Sinus rhythm"));
        }
    }
}
