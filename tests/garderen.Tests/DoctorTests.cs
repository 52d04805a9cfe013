/*
 * UI tests that drive the app as a doctor against a test server: sign-in, patient search by name
 * or scanned tax code, check-in form validation, adding a patient to the working group, the
 * group's last measurements and changing group. Small static helpers wrap the waits each screen
 * needs (current activity, progress bar gone, popup shown) so the tests read as user steps, and
 * some are reused by other test classes. The server's store is shared by every test in the class
 * and by the server thread, so tests change it only under its lock and put back what they change
 * in finally blocks. Assertions read both the screens and the store, which checks what the app
 * actually sent.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Android.App;
using Android.Content;
using Android.Devices;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Server;
using Xunit;

namespace garderen.Tests
{
    /// <summary>
    /// One ServerFixture is shared by all tests of the class, so a store change made by one test is
    /// still there for the next unless it is undone.
    /// </summary>
    public class DoctorTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public DoctorTests(ServerFixture server) => this.server = server;

        /// <summary>Signs the doctor in (picking the first group when asked) and waits for the patient search.</summary>
        internal static void SignInDoctor(string url, string doctor = "doctor1")
        {
            App.SignInFromLogin(url, doctor, doctor);
            // The default doctor gets no group dialog here; any other doctor gets one whose items
            // arrive asynchronously, so the test waits for them before confirming.
            if (doctor != "doctor1")
            {
                Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Items != null));
                Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
            }
            // Waiting for the search button as well means callers can type into the search form
            // right away.
            Assert.True(Host.WaitFor(() => Host.Current is HomeActivity && App.View<Button>(Resource.Id.patient_search) != null));
        }

        internal static void SearchByName(string lastName, string firstName)
        {
            // The fields are set directly; validation happens only on the search tap, as the
            // short-input test shows.
            TypeName(lastName, firstName);
            App.Tap(Resource.Id.patient_search);
        }

        static void TypeName(string lastName, string firstName)
        {
            App.View<EditText>(Resource.Id.patient_last_name).Text = lastName;
            App.View<EditText>(Resource.Id.patient_first_name).Text = firstName;
        }

        internal static RecyclerView Results()
        {
            // A hidden progress bar means the first page has loaded; reading the list earlier
            // could give an item count of zero.
            Assert.True(Host.WaitFor(() => Host.Current is PatientSelectionActivity && App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));
            return App.View<RecyclerView>(Resource.Id.recyclerView);
        }

        /// <summary>Presses back once the screen has loaded (back is off while it loads).</summary>
        static void Back()
        {
            Assert.True(Host.WaitFor(() => App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));
            // Calls the activity's own back handling, the same path as the system back key.
            Host.Current.OnBackPressed();
        }

        static TextInputLayout Field(int id) => App.View<TextInputLayout>(id);

        /// <summary>Types the start of an entry in a list field and taps the first proposal.</summary>
        static void Pick(int id, string start)
        {
            // The layout's EditText is an AutoCompleteTextView; setting text is what starts the
            // filtering that shows the proposals popup.
            var field = (AutoCompleteTextView)Field(id).EditText;
            field.Text = start;
            Assert.True(Host.WaitFor(() => field.IsPopupShowing));
            field.PerformItemClick(0);
        }

        static void OpenCheckIn()
        {
            App.Tap(Resource.Id.patient_register);
            // The countries come from the server while the form opens.
            Assert.True(Host.WaitFor(() => Host.Current is PatientCheckInActivity
                && ((AutoCompleteTextView)Field(Resource.Id.check_in_patient_birth_state_input_layout).EditText).Adapter != null));
        }

        /// <summary>
        /// BindItem binds the adapter's item into a holder, so it can read rows that are not laid
        /// out on screen, unlike GetChildAt.
        /// </summary>
        static string NameAt(RecyclerView list, int position) => list.BindItem(position).ItemView.FindViewById<TextView>(Resource.Id.patient_name).Text;

        static NavigationView Menu => App.View<NavigationView>(Resource.Id.nav_view);

        /// <summary>The patients of the measurements listed, once the list has loaded.</summary>
        static string[] ListedPatients()
        {
            Host.WaitFor(() => App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone);
            var list = App.View<RecyclerView>(Resource.Id.measurements_recyclerView);
            // Reads every adapter item, not only the visible rows, so the result is the whole
            // loaded list.
            return Enumerable.Range(0, list.GetAdapter().ItemCount)
                .Select(i => list.BindItem(i).ItemView.FindViewById<TextView>(Resource.Id.patient_name).Text).ToArray();
        }

        [Fact]
        public void ADoctorSearchesByLastNameAndGetsTwoMatchesPageByPage()
        {
            // The store is also used by the server thread, hence the lock; the user is cloned by
            // re-parsing so the copy shares no JSON nodes with the original.
            lock (server.Store)
            {
                // The copy keeps the original's last name, so the search on "Ross" and "Ma"
                // matches two users.
                var marta = JsonNode.Parse(server.Store.Users.Single(u => (string)u["username"] == "anna.rossini").ToJsonString()).AsObject();
                marta["id"] = Store.NewId();
                marta["username"] = "marta.rossini";
                marta["firstName"] = "Marta";
                marta["taxCode"] = "RSSMRT80A41F205X";
                server.Store.Users.Add(marta);
                // With one item per page, the first response holds one match and the second only
                // comes after scrolling.
                server.Store.PageSize = 1;
            }
            try
            {
                SignInDoctor(server.Url);
                SearchByName("Ross", "Ma");

                var list = Results();
                Assert.Equal(App.Text(Resource.String.patient_selection_or_checkin), App.View<TextView>(Resource.Id.info_textview).Text);
                Assert.Equal(1, list.GetAdapter().ItemCount);
                Assert.Equal("Mario Rossi", NameAt(list, 0));
                Assert.Equal("Roma (Roma)", list.GetChildAt(0).FindViewById<TextView>(Resource.Id.patient_birth_city).Text);

                // Scrolling the list is what asks for the next page; the count then grows from 1
                // to 2.
                list.ScrollBy(0, 100);
                Assert.True(Host.WaitFor(() => list.GetAdapter().ItemCount == 2));
                Assert.Equal("Marta Rossini", NameAt(list, 1));
            }
            finally
            {
                // Restored in finally so later tests on the shared fixture get normal pages even
                // if an assertion failed.
                lock (server.Store)
                    server.Store.PageSize = 20;
            }
        }

        [Fact]
        public void ADoctorScansATaxCodeAndGetsOnePatient()
        {
            SignInDoctor(server.Url);
            App.View<CheckBox>(Resource.Id.search_by_tax_code_checkBox).Checked = true;
            // The scanner hands back this value when the scan button opens it; the app then fills
            // the tax code field on return to the home screen.
            BarcodeScanner.InFront = "RSSMRA70E12H501U";
            App.Tap(Resource.Id.patient_search_scan_barcode);
            Assert.True(Host.WaitFor(() => Host.Current is HomeActivity && App.View<EditText>(Resource.Id.patient_taxcode).Text == "RSSMRA70E12H501U"));
            App.Tap(Resource.Id.patient_search);

            var list = Results();
            Assert.Equal(1, list.GetAdapter().ItemCount);
            Assert.Equal("Mario Rossi", NameAt(list, 0));
        }

        /// <summary>
        /// Rows: a one-letter last name and an empty first name both give fields_not_empty; a tax
        /// code of 15 characters, one shorter than the scanned code, gives taxcode_mandatory.
        /// </summary>
        [Theory]
        [InlineData("R", "Mario", null, Resource.String.fields_not_empty)]
        [InlineData("Rossi", "", null, Resource.String.fields_not_empty)]
        [InlineData(null, null, "RSSMRA70E12H501", Resource.String.taxcode_mandatory)]
        public void ShortSearchInputShowsTheMessageAndSendsNothing(string lastName, string firstName, string taxCode, int message)
        {
            SignInDoctor(server.Url);
            if (taxCode != null)
            {
                App.View<CheckBox>(Resource.Id.search_by_tax_code_checkBox).Checked = true;
                App.View<EditText>(Resource.Id.patient_taxcode).Text = taxCode;
                App.Tap(Resource.Id.patient_search);
            }
            else
            {
                // The user corrects the last name after typing both: one letter disables the first name again.
                TypeName("Rossi", firstName);
                App.View<EditText>(Resource.Id.patient_last_name).Text = lastName;
                // Worked: "R" has length 1, so the first name is disabled again; "Rossi" has
                // length 5, so it stays enabled.
                Assert.Equal(lastName.Length >= 2, App.View<EditText>(Resource.Id.patient_first_name).Enabled);
                App.Tap(Resource.Id.patient_search);
            }

            // The message dialog, together with still being on the home screen, shows that no
            // search screen was opened.
            Assert.Equal(App.Text(message), Host.Last<Dialog>().Message);
            Assert.IsType<HomeActivity>(Host.Current);
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("Ita", true)]
        [InlineData("Fra", false)]
        public void CheckInNeedsNamesBirthDateCountrySexAndForItalyTheBirthCity(string country, bool cityNeeded)
        {
            SignInDoctor(server.Url);
            OpenCheckIn();
            int users;
            // The user count taken before saving lets the last assertion prove that no patient was
            // created.
            lock (server.Store)
                users = server.Store.Users.Count;
            if (country != null)
                Pick(Resource.Id.check_in_patient_birth_state_input_layout, country);
            App.Tap(Resource.Id.check_in_patient_save);

            var upTo50 = string.Format(App.Text(Resource.String.field_mandatory_chars_limit), 50);
            var required = App.Text(Resource.String.field_mandatory);
            Assert.Equal(upTo50, Field(Resource.Id.check_in_patient_name_input_layout).Error);
            Assert.Equal(upTo50, Field(Resource.Id.check_in_patient_surname_input_layout).Error);
            Assert.Equal(required, Field(Resource.Id.check_in_patient_birth_date_input_layout).Error);
            // Worked rows: no country gives a required error on the country field; "Ita" picks the
            // first proposal and makes the birth city visible and required; "Fra" leaves the city
            // hidden with no error.
            Assert.Equal(country == null ? required : null, Field(Resource.Id.check_in_patient_birth_state_input_layout).Error);
            Assert.Equal(cityNeeded ? required : null, Field(Resource.Id.check_in_patient_birth_city_input_layout).Error);
            Assert.Equal(cityNeeded ? ViewStates.Visible : ViewStates.Gone, Field(Resource.Id.check_in_patient_birth_city_input_layout).Visibility);
            Assert.Equal(required, Field(Resource.Id.check_in_patient_sex_input_layout).Error);
            Assert.IsType<PatientCheckInActivity>(Host.Current);
            lock (server.Store)
                Assert.Equal(users, server.Store.Users.Count);
        }

        [Fact]
        public void PickingAPatientOfAnotherGroupAddsThemToTheGroupAndOpensTheirDashboard()
        {
            // The default doctor works in the group named in the dialog, and the picked patient is
            // not in it yet, so the app asks before adding them.
            SignInDoctor(server.Url);
            SearchByName("Bian", "Lu");
            Results().BindItem(0).ItemView.PerformClick();

            Assert.True(Host.WaitFor(() => Host.Last<Dialog>() != null));
            Assert.Equal(string.Format(App.Text(Resource.String.patient_not_in_working_group), "Cardiologia Nord"), Host.Last<Dialog>().Message);
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity));
            // The selection screen is removed from the back stack once the dashboard opens.
            Assert.DoesNotContain(Host.BackStack, a => a is PatientSelectionActivity);
            Assert.Equal("Bianchi", UserHelper.CurrentUser.LastName);
            // The new group is appended after the patient's existing one, in that order.
            lock (server.Store)
                Assert.Equal(new[] { "Cardiologia Sud", "Cardiologia Nord" },
                    server.Store.FindUserByName("luca.bianchi")["userGroups"].AsArray().Select(g => (string)g["name"]));
        }

        [Fact]
        public void WhenAddingThePatientToTheGroupFailsTheErrorShowsAndTheNextPickAsksAgain()
        {
            JsonObject luca;
            lock (server.Store)
            {
                luca = server.Store.FindUserByName("luca.bianchi");
                // Luca is in the other group only, as in the seed.
                luca["userGroups"] = new JsonArray(luca["userGroups"].AsArray().Where(g => (string)g["name"] != "Cardiologia Nord").Select(g => g.DeepClone()).ToArray());
            }
            SignInDoctor(server.Url);
            SearchByName("Bian", "Lu");
            var list = Results();
            list.BindItem(0).ItemView.PerformClick();
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>() != null));
            int at;
            lock (server.Store)
            {
                // Removing the patient after the dialog opens makes the add request fail on the
                // server; the index is saved so the same object goes back to its old position.
                at = server.Store.Users.IndexOf(luca);
                server.Store.Users.Remove(luca);
            }
            try
            {
                Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
                Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(Resource.String.generic_error)));
                Assert.IsType<PatientSelectionActivity>(Host.Current);
            }
            finally
            {
                lock (server.Store)
                    server.Store.Users.Insert(at, luca);
            }

            // Host.Shown only grows, so waiting for it to pass the saved count tells the new
            // dialog apart from the earlier error dialog.
            int shown = Host.Shown.Count;
            list.BindItem(0).ItemView.PerformClick();
            Assert.True(Host.WaitFor(() => Host.Shown.Count > shown));
            Assert.Equal(string.Format(App.Text(Resource.String.patient_not_in_working_group), "Cardiologia Nord"), Host.Last<Dialog>().Message);
        }

        [Fact]
        public void WithTheServerDownAPatientIsNotAddedToTheGroupTheDoctorChangesTo()
        {
            // Uses a separate server from ServerStandIn so the shared fixture stays untouched; it
            // is disposed once the dashboard has loaded, so the later add request finds no server.
            var down = MeasurementTests.Off(() => ServerStandIn.StartAsync());
            SignInDoctor(ServerStandIn.BaseUrl(down), "doctor2");
            SearchByName("Ross", "Ma");
            Results().BindItem(0).ItemView.PerformClick();
            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity && App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));
            MeasurementTests.Off(async () => { await down.DisposeAsync(); return true; });

            Host.Current.SelectOptionsItem(Resource.Id.nav_change_group);
            // Index 1 is the second group, named in the next assertion.
            Host.Last<Dialog>().PickItem(1);
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
            Assert.Equal(string.Format(App.Text(Resource.String.patient_not_in_working_group), "Cardiologia Sud"), Host.Last<Dialog>().Message);
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Title == App.Text(Resource.String.error)));
            // After the failure the current user's groups still hold only the first group.
            Assert.Equal(new[] { "Cardiologia Nord" }, UserHelper.CurrentUser.UserGroups.Select(g => g.Name));
        }

        [Fact]
        public void APatientNotFoundIsRegisteredAndThenFoundBySearch()
        {
            SignInDoctor(server.Url);
            SearchByName("Ferri", "Carla");
            // With no match the list is hidden and the info text changes to not found.
            Assert.Equal(ViewStates.Gone, Results().Visibility);
            Assert.Equal(App.Text(Resource.String.patient_not_found), App.View<TextView>(Resource.Id.info_textview).Text);

            OpenCheckIn();
            // The check-in form is filled in from the names typed in the search.
            Assert.Equal("Carla", Field(Resource.Id.check_in_patient_name_input_layout).EditText.Text);
            Assert.Equal("Ferri", Field(Resource.Id.check_in_patient_surname_input_layout).EditText.Text);
            // The first tap gives the field focus and opens the picker; a second tap opens one more.
            var birthDate = Field(Resource.Id.check_in_patient_birth_date_input_layout).EditText;
            foreach (var day in new[] { 4, 5 })
            {
                int shown = Host.Shown.Count;
                App.Touch(birthDate);
                Assert.Single(Host.Shown.Skip(shown).OfType<DatePickerDialog>());
                // Android date pickers count months from 0, so 2 is March; the second round, with
                // day 5, is the value that stays.
                Host.Last<DatePickerDialog>().UpdateDate(1980, 2, day);
                Host.Last<DatePickerDialog>().PressButton(DialogButtonType.Positive);
            }
            // Shown as day/month/year, while the server receives the ISO form checked below.
            Assert.Equal("05/03/1980", birthDate.Text);
            Pick(Resource.Id.check_in_patient_birth_state_input_layout, "Ita");
            Pick(Resource.Id.check_in_patient_birth_city_input_layout, "Mod");
            var sex = (AutoCompleteTextView)Field(Resource.Id.check_in_patient_sex_input_layout).EditText;
            sex.PerformClick();
            // The second entry of the sex list is stored by the server as "F".
            sex.PerformItemClick(1);
            App.Tap(Resource.Id.check_in_patient_save);

            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity));
            Assert.Equal(App.Text(Resource.String.patient_check_in_completed), Host.Last<Toast>().Text);
            lock (server.Store)
            {
                var carla = server.Store.FindUserByName("carla.ferri");
                Assert.Equal("1980-03-05", (string)carla["birthDate"]);
                Assert.Equal("F", (string)carla["userInfo"]["sex"]);
                Assert.Equal("Modena", (string)carla["userDetail"]["birthCity"]["name"]);
                // A newly registered patient is put into the signing-in doctor's working group.
                Assert.Equal("Cardiologia Nord", (string)carla["userGroups"][0]["name"]);
            }

            // Back from the dashboard and from the empty result, to the search.
            Back();
            Assert.True(Host.WaitFor(() => Host.Current is PatientSelectionActivity));
            Back();
            Assert.True(Host.WaitFor(() => Host.Current is HomeActivity));
            SearchByName("Ferri", "Carla");
            Assert.Equal("Carla Ferri", NameAt(Results(), 0));
        }

        [Fact]
        public void ADoctorSeesTheLastMeasurementsOfTheGroupAndSignsOut()
        {
            SignInDoctor(server.Url);
            // The header shows the signed-in doctor's name, and the change-group item is hidden
            // for this doctor.
            Assert.Equal("Giulia Verdi", Menu.GetHeaderView(0).FindViewById<TextView>(Resource.Id.nav_username).Text);
            Assert.False(Menu.Menu.FindItem(Resource.Id.nav_change_group).IsVisible);

            Menu.SelectItem(Resource.Id.nav_last_measurements);
            // Waits for a non-empty list first so the order check does not run on an empty, still
            // loading list.
            Assert.True(Host.WaitFor(() => ListedPatients().Length > 0));
            // Newest first: Mario's own pressure (no group, his group is this one), Anna's weight, Mario's Holter.
            Assert.Equal(new[] { "Mario Rossi", "Anna Rossini", "Mario Rossi" }, ListedPatients());

            Menu.SelectItem(Resource.Id.nav_logout);
            Assert.True(Host.WaitFor(() => Host.Current is LoginActivity));
            // Signing out clears both the current doctor and the working group.
            Assert.Null(UserHelper.CurrentDoctor);
            Assert.Null(UserHelper.CurrentWorkingGroup);
        }

        [Fact]
        public void ADoctorChangesTheWorkingGroupAndTheOpenListFollows()
        {
            lock (server.Store)
            {
                // The added measurement belongs to the other group, so it must not be listed until
                // the doctor switches to it.
                var weight = JsonNode.Parse(@"{""date"": ""-1d"", ""patient"": {""id"": ""927263ee-0cff-4d7d-9357-1ccda9195e8b""},
                    ""measurementCategory"": {""id"": ""744e79c0-c022-431a-b89d-24dc6b61a245""}, ""userGroup"": {""id"": ""d1af18ff-acf8-40cd-8a36-532d4c5900ac""},
                    ""measurementValues"": [{""value"": 85, ""measurementType"": {""id"": ""59f103ff-cc6c-4d6c-b210-f00f5eda129c""}}]}").AsObject();
                Assert.Null(server.Store.ResolveMeasurement(weight, null, fresh: true));
                server.Store.Measurements.Add(weight);
            }
            SignInDoctor(server.Url, "doctor2");
            Menu.SelectItem(Resource.Id.nav_last_measurements);
            Assert.True(Host.WaitFor(() => ListedPatients().Length > 0));
            // Under the first group, the patient of the added measurement is absent.
            Assert.DoesNotContain("Luca Bianchi", ListedPatients());

            Menu.SelectItem(Resource.Id.nav_change_group);
            // The dialog lists both groups, and the second one is picked next.
            Assert.Equal(new[] { "Cardiologia Nord", "Cardiologia Sud" }, Host.Last<Dialog>().Items);
            Host.Last<Dialog>().PickItem(1);
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

            Assert.Equal("Cardiologia Sud", UserHelper.CurrentWorkingGroup.Name);
            // The open list reloads by itself after the switch and shows only the new group's
            // measurement.
            Assert.True(Host.WaitFor(() => ListedPatients().SequenceEqual(new[] { "Luca Bianchi" })));
        }
    }
}
