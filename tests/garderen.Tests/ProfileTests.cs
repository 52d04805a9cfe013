/*
 * UI tests that drive the app against the shared test server to cover the patient profile, a
 * doctor's edit of patient details, unit and language preferences, the information screen and the
 * medical report download. SignIn, Loaded and DashboardRow give the tests their common path: log
 * in, wait until a screen's progress bar is gone, then find a dashboard row by measurement
 * category id. Photo tests build a JPEG with a chosen orientation, hand it to the fake camera or
 * gallery, and check the bitmap stored in preferences. Tests that read or change the server's
 * store do so under a lock on it.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Devices;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Text;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Helpers;
using garderen.Helpers;
using Xunit;

namespace garderen.Tests
{
    /// <summary>Profile, patient details, preferences, information and the medical report.</summary>
    public class ProfileTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Supplied once for the whole class by xUnit, so every test talks to the same server and
        /// store.
        /// </summary>
        readonly ServerFixture server;

        public ProfileTests(ServerFixture server) => this.server = server;

        /// <summary>Signs in from the login screen and waits for the dashboard (a doctor's: the patient search).</summary>
        void SignIn(string user, string password)
        {
            App.SignInFromLogin(server.Url, user, password);
            // Either a patient's dashboard has finished loading, or a doctor's HomeActivity shows
            // its patient search button.
            Assert.True(Host.WaitFor(() => Loaded(typeof(PatientMainActivity)) || (Host.Current is HomeActivity && App.View<Button>(Resource.Id.patient_search) != null)));
        }

        /// <summary>
        /// Compares the exact runtime type, so a subclass of the screen does not count, and needs
        /// the progress bar hidden so the screen's data is loaded.
        /// </summary>
        static bool Loaded(System.Type screen) => Host.Current?.GetType() == screen && App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone;

        /// <summary>A JPEG of the size, with an EXIF orientation tag (1 upright, 6 turned a quarter).</summary>
        static byte[] Jpeg(int width, int height, int orientation = 1)
        {
            var stream = new MemoryStream();
            // The bitmap is only a source of valid JPEG bytes. The orientation comes from the EXIF
            // block added next.
            Bitmap.CreateBitmap(width, height, Bitmap.Config.Rgb565).Compress(Bitmap.CompressFormat.Jpeg, 90, stream);
            // APP1 "Exif": a little-endian TIFF header and one IFD entry, Orientation (0x0112), one SHORT.
            byte[] exif = { 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0,
                1, 0, 0x12, 0x01, 3, 0, 1, 0, 0, 0, (byte)orientation, 0, 0, 0, 0, 0, 0, 0 };
            var jpeg = stream.ToArray();
            // Keeps the first two bytes (the JPEG start marker) at the front and puts the APP1
            // segment right after them, where readers look for EXIF.
            return jpeg.Take(2).Concat(exif).Concat(jpeg.Skip(2)).ToArray();
        }

        /// <summary>
        /// Reads the stored photo back from the preference, so the test checks what persists and
        /// not only what is shown.
        /// </summary>
        static Bitmap StoredPhoto() => PhotoHelper.StringToBitmap(PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_IMAGE_AS_STRING"));

        static void OpenProfileAndTapPhoto(bool camera)
        {
            App.Tap(Resource.Id.home_userimage);
            App.Tap(Resource.Id.profile_edit_image);
            // The positive button picks the camera and the negative one the gallery. The wait ends
            // only once a photo string has been stored.
            Host.Last<Dialog>().PressButton(camera ? DialogButtonType.Positive : DialogButtonType.Negative);
            Assert.True(Host.WaitFor(() => Host.Current is ProfileActivity && UserPreferences.Instance.ImageAsString != null));
        }

        [Fact]
        public void ThePatientSeesTheProfileAndTakesAPhoto()
        {
            SignIn("patient", "patient");
            // The fake camera returns a 4000×3000 upright JPEG.
            MediaApps.InFrontOfCamera = Jpeg(4000, 3000);
            OpenProfileAndTapPhoto(camera: true);

            Assert.Equal("Mario", App.View<TextView>(Resource.Id.profile_firstname).Text);
            Assert.Equal("Rossi", App.View<TextView>(Resource.Id.profile_lastname).Text);
            Assert.Equal("mario.rossi@example.org", App.View<TextView>(Resource.Id.profile_email).Text);
            Assert.Equal(App.Text(Resource.String.male), App.View<TextView>(Resource.Id.profile_gender).Text);
            Assert.StartsWith("175 ", App.View<TextView>(Resource.Id.profile_height).Text);
            Assert.Equal(ViewStates.Gone, App.View<View>(Resource.Id.profile_edit).Visibility);
            // Resized to at most 512 on the long side and kept for the next start.
            var photo = StoredPhoto();
            // The long side 4000 scales to 512 (a factor of 0.128), so 3000 becomes 384.
            Assert.Equal((512, 384), (photo.Width, photo.Height));
            // Back on the dashboard the patient's picture is the new photo.
            Host.Current.OnBackPressed();
            Host.RunUntilIdle();
            // The dashboard picture has the stored photo's width of 512, not the camera's 4000.
            Assert.Equal(512, ((BitmapDrawable)App.View<ImageView>(Resource.Id.home_userimage).Drawable).Bitmap.Width);
        }

        [Fact]
        public void ADoctorEditsThePatientsHeightAndTheServerKeepsIt()
        {
            SignIn("doctor1", "doctor1");
            App.View<EditText>(Resource.Id.patient_last_name).Text = "Rossini";
            App.View<EditText>(Resource.Id.patient_first_name).Text = "Anna";
            App.Tap(Resource.Id.patient_search);
            Assert.True(Host.WaitFor(() => Loaded(typeof(PatientSelectionActivity))));
            // Opens the first search result; the search names are expected to match a single
            // patient.
            App.View<RecyclerView>(Resource.Id.recyclerView).BindItem(0).ItemView.PerformClick();
            Assert.True(Host.WaitFor(() => Loaded(typeof(PatientMainActivity))));
            App.Tap(Resource.Id.home_userimage);
            App.Tap(Resource.Id.profile_edit);
            Assert.True(Host.WaitFor(() => Loaded(typeof(PatientEditProfileActivity))));

            // A local helper because the form's inputs are reached through their TextInputLayout
            // wrappers.
            EditText Field(int id) => App.View<TextInputLayout>(id).EditText;
            Assert.Equal("05/12/1982", Field(Resource.Id.check_in_patient_birth_date_input_layout).Text);
            Assert.Equal("Italia", Field(Resource.Id.check_in_patient_birth_state_input_layout).Text);
            Assert.Equal("F", Field(Resource.Id.check_in_patient_sex_input_layout).Text);
            Assert.Equal("164", Field(Resource.Id.check_in_patient_height_input_layout).Text);
            Field(Resource.Id.check_in_patient_height_input_layout).Text = "170";
            Field(Resource.Id.check_in_patient_weight_input_layout).Text = "58.5";
            // Saved on a phone whose locale writes decimals with a comma: the typed dot is still the decimal point.
            var culture = CultureInfo.CurrentCulture;
            // The culture is switched only around the save tap and restored in finally, so a
            // failure does not leave other tests running under it.
            CultureInfo.CurrentCulture = new CultureInfo("it-IT");
            try { App.Tap(Resource.Id.check_in_patient_save); }
            finally { CultureInfo.CurrentCulture = culture; }

            Assert.True(Host.WaitFor(() => Host.Current is ProfileActivity));
            Assert.Equal(App.Text(Resource.String.patient_check_in_completed), Host.Last<Toast>().Text);
            // The store is read under its lock, as every test here does while the server may be
            // using it.
            lock (server.Store)
            {
                var anna = server.Store.FindUserByName("anna.rossini");
                Assert.Equal(170, (decimal)anna["userInfo"]["height"]);
                Assert.Equal(58.5m, (decimal)anna["userInfo"]["weight"]);
                Assert.Equal("F", (string)anna["userInfo"]["sex"]);
                // A field the test never edited must survive the save unchanged.
                Assert.Equal("Milano", (string)anna["userDetail"]["birthCity"]["name"]);
            }
            // The profile opened again shows the saved height.
            Host.Current.OnBackPressed();
            Host.RunUntilIdle();
            App.Tap(Resource.Id.home_userimage);
            // The height is read again from the reopened profile, so it must come back saved.
            Assert.StartsWith("170 ", App.View<TextView>(Resource.Id.profile_height).Text);
        }

        /// <summary>The dashboard's row of the patient's measurement of a category, once loaded.</summary>
        static View DashboardRow(string categoryId)
        {
            var list = App.View<RecyclerView>(Resource.Id.home_recyclerView);
            // Waits for the adapter to have rows before looking up the category.
            Assert.True(Host.WaitFor(() => list.GetAdapter()?.ItemCount > 0));
            var adapter = (garderen.Droid.Adapters.MeasurementAdapter)list.GetAdapter();
            // Binds the row at the category's index so its views hold that measurement's values.
            return list.BindItem(adapter.Measurements.FindIndex(m => m.MeasurementCategory.Id == categoryId)).ItemView;
        }

        static string ShownWeight()
        {
            var row = DashboardRow("744e79c0-c022-431a-b89d-24dc6b61a245");
            // Joins value and unit with a space, as in "58.4 Kg".
            return row.FindViewById<TextView>(Resource.Id.measurement_subview_value).Text + " " + row.FindViewById<TextView>(Resource.Id.measurement_subview_measurementUnit).Text;
        }

        [Fact]
        public void AfterChoosingPoundsTheDashboardShowsTheWeightInPounds()
        {
            SignIn("anna.rossini", "anna");
            Assert.Equal("58.4 Kg", ShownWeight());

            Host.Current.FindViewById<NavigationView>(Resource.Id.nav_view).SelectItem(Resource.Id.nav_preferences);
            Host.RunUntilIdle();
            App.Tap(Resource.Id.preferences_weight_lb);
            App.Tap(Resource.Id.preferences_save);

            Assert.True(Host.WaitFor(() => Loaded(typeof(PatientMainActivity))));
            // 58.4 kg × 2.20462 ≈ 128.75 lb, so the dashboard converts the stored kilograms for
            // display.
            Assert.Equal("128.75 lb", ShownWeight());
            // The choice is also kept in preferences under the weight unit key.
            Assert.Equal((int)WeightUnits.Lb, PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_WEIGHT_UNIT", -1));
        }

        [Theory]
        [InlineData(4000, 3000, 1, 512, 384)]
        [InlineData(4000, 3000, 6, 384, 512)]
        [InlineData(3000, 4000, 8, 512, 384)]
        [InlineData(300, 200, 1, 300, 200)]
        public void AGalleryPhotoIsSampledScaledAndTurnedUpright(int width, int height, int orientation, int storedWidth, int storedHeight)
        {
            SignIn("patient", "patient");
            // The gallery returns this content URI. The JPEG is written to the file that
            // ContentFiles maps it to, so the app reads it from there.
            MediaApps.GalleryPick = Android.Net.Uri.Parse("content://media/external/images/media/42");
            var file = ContentFiles.PathOf(MediaApps.GalleryPick);
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Jpeg(width, height, orientation));
            OpenProfileAndTapPhoto(camera: false);

            var photo = StoredPhoto();
            Assert.Equal((storedWidth, storedHeight), (photo.Width, photo.Height));
        }

        [Fact]
        public void TheChosenLanguageIsStoredAndReadBackEnglishThenItalian()
        {
            App.Start(server.Url);
            // English is chosen first and Italian second, so the second pass overwrites a stored
            // value and the test sees that change too.
            foreach (var (button, language) in new[] { (Resource.Id.preferences_language_english, Languages.English), (Resource.Id.preferences_language_italian, Languages.Italian) })
            {
                App.Tap(Resource.Id.ecg_home_preferences);
                App.Tap(button);
                App.Tap(Resource.Id.preferences_save);
                Assert.True(Host.WaitFor(() => Host.Current is ECGLiveCapture.StartActivity));
                Assert.Equal((int)language, PreferenceHelper.Instance.GetInteger("SHARED_PREFERENCES_LANGUAGE", -1));
                // A new start of the app reads the stored choice back.
                App.Start(server.Url, dataDir: Host.DataDir);
                App.Tap(Resource.Id.ecg_home_preferences);
                Assert.True(App.View<RadioButton>(button).Checked);
                // Leaves the preferences screen, so the next pass starts by tapping the
                // preferences button again.
                Host.Current.OnBackPressed();
                Host.RunUntilIdle();
            }
        }

        [Fact]
        public void InformationShowsTheVersionAndOpensTheWebsites()
        {
            App.Start(server.Url);
            App.Tap(Resource.Id.ecg_home_login);
            App.Tap(Resource.Id.login_galmetix);

            // IsType needs exactly InformationActivity, not a subclass.
            Assert.IsType<InformationActivity>(Host.Current);
            Assert.Equal("Version 1.0", App.View<TextView>(Resource.Id.info_version).Text);
            App.Tap(Resource.Id.info_chroniccare);
            Assert.Equal(Intent.ActionView, Host.Current.Intent.Action);
            Assert.Equal("http://" + App.Text(Resource.String.website_chroniccare), Host.Current.Intent.Data.ToString());
        }

        /// <summary>Taps the patient's Holter measurement on the dashboard.</summary>
        static void OpenMedicalReport()
        {
            DashboardRow("ccdc69a4-37b6-4276-905c-c752ab476027").PerformClick();
            Host.RunUntilIdle();
            Assert.IsType<DownloadMedicalReportActivity>(Host.Current);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ThePatientDownloadsTheMedicalReportAndOpensItsFolder(bool sessionExpired)
        {
            SignIn("patient", "patient");
            // Clearing the server's sessions makes the token from sign-in unknown to the server,
            // yet the download must still finish.
            if (sessionExpired)
                lock (server.Store)
                    server.Store.Sessions.Clear();
            OpenMedicalReport();

            var done = App.View<TextView>(Resource.Id.textView);
            Assert.True(Host.WaitFor(() => done.Text.StartsWith(App.Text(Resource.String.download_completed))));
            // The label is the "completed" text followed directly by the saved path. The path is
            // whatever follows that prefix.
            var path = done.Text.Substring(App.Text(Resource.String.download_completed).Length);
            Assert.StartsWith(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Download", "Report_Rossi_Mario_"), path);
            lock (server.Store)
                Assert.Equal(server.Store.MedicalReportFiles["report-1"], File.ReadAllBytes(path));
            // Exactly one completed download must name this path, so a repeated request after the
            // expired session leaves no second entry.
            Assert.Single(DownloadManager.FromContext(Host.Current).CompletedDownloads, d => d.Path == path);

            // The path is a link to the download folder, handed to a viewer.
            var link = ((ISpanned)done.TextFormatted).GetSpans(0, done.Text.Length, null).OfType<Android.Text.Style.ClickableSpan>().Single();
            link.OnClick(done);
            Host.RunUntilIdle();
            Assert.Equal(Intent.ActionView, Host.Current.Intent.Action);
            // The viewer gets the folder holding the file, not the file.
            Assert.Equal(System.IO.Path.GetDirectoryName(path), Host.Current.Intent.Data.ToString());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void AReportTheServerLacksOrSendsLateShowsTheErrorAndLeavesNoFile(bool late)
        {
            byte[] pdf;
            lock (server.Store)
            {
                // The report bytes are kept so the finally block can put them back for later
                // tests.
                pdf = server.Store.MedicalReportFiles["report-1"];
                if (!late)
                    server.Store.MedicalReportFiles.Remove("report-1");
            }
            try
            {
                SignIn("patient", "patient");
                // Holding the store keeps the server from answering within the app's 10 s wait.
                if (late)
                    System.Threading.Monitor.Enter(server.Store);
                OpenMedicalReport();

                Assert.True(Host.WaitFor(() => Host.Last<Dialog>() != null, 20000));
                Assert.Equal(App.Text(Resource.String.generic_error), Host.Last<Dialog>().Message);
                // A failed download must leave the Download folder empty, with no partial file.
                Assert.Empty(Directory.GetFiles(System.IO.Path.Combine(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, "Download")));
                Assert.Empty(DownloadManager.FromContext(Host.Current).CompletedDownloads);
            }
            finally
            {
                // Releases the lock only if this thread still holds it. That is true only in the
                // late case, because the earlier lock statements have already released theirs.
                if (System.Threading.Monitor.IsEntered(server.Store))
                    System.Threading.Monitor.Exit(server.Store);
                lock (server.Store)
                    server.Store.MedicalReportFiles["report-1"] = pdf;
            }
        }
    }
}
