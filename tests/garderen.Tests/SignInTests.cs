/*
 * Drives the app's sign-in flows end to end against the shared server from ServerFixture. App taps
 * views and enters credentials, while Host.WaitFor and Host.RunUntilIdle advance the UI until a
 * condition holds. Each test starts the app with App.Start, sometimes seeding saved credentials or
 * a working group before launch. It then checks the current activity, dialogs, toasts, stored
 * preferences and the lists copied into SharedData. The fixture's Store is shared by every test
 * and read by the server, so tests that edit it do so under a lock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Network;
using garderen.Server;
using Range = garderen.Domain.Range;
using Xunit;

namespace garderen.Tests
{
    public class SignInTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;

        public SignInTests(ServerFixture server) => this.server = server;

        static void SavedPatient() => UserHelper.SaveCredentials("patient", "patient");

        /// <summary>
        /// Single requires exactly one launcher on the back stack; this reads one of its buttons
        /// after the login screen has closed over it.
        /// </summary>
        static Button Launcher(int id) => Host.BackStack.OfType<ECGLiveCapture.StartActivity>().Single().FindViewById<Button>(id);

        /// <summary>Once the launcher has loaded, taps its Start and waits for the ECG screen.</summary>
        static void StartEcg()
        {
            Assert.True(Host.WaitFor(() => App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));
            App.Tap(Resource.Id.ecg_home_start);
            // Both conditions must hold: the ECG screen is current and no login screen is left
            // behind, so reaching it needed no manual sign-in.
            Assert.True(Host.WaitFor(() => Host.Current is EcgMainActivity && !Host.BackStack.OfType<LoginActivity>().Any()));
        }

        [Fact]
        public void APatientSignsInFromTheLauncherAndGetsTheServerLists()
        {
            // Signs in from the launcher's Login button with the store's patient/patient account,
            // whose first name the test expects to be Mario.
            App.Start(server.Url);
            App.Tap(Resource.Id.ecg_home_login);
            App.SignIn("patient", "patient");

            // The login screen leaving the back stack marks the end of sign-in; the launcher's
            // buttons then swap, with logout shown and login hidden.
            Assert.True(Host.WaitFor(() => !Host.BackStack.OfType<LoginActivity>().Any()));
            Assert.Equal(ViewStates.Visible, Launcher(Resource.Id.ecg_home_logout).Visibility);
            Assert.Equal(ViewStates.Gone, Launcher(Resource.Id.ecg_home_login).Visibility);
            Assert.Equal("patient", PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_USERNAME));
            Assert.Equal("Mario", UserHelper.CurrentUser.FirstName);
            // Each SharedData list must hold as many entries as the server store, showing all
            // three lists were fetched after sign-in.
            Assert.Equal(server.Store.Ranges.Count, SharedData.Ranges.Count);
            Assert.Equal(server.Store.Categories.Count, SharedData.MeasurementCategories.Count);
            Assert.Equal(server.Store.Types.Count, SharedData.MeasurementTypes.Count);
        }

        [Theory]
        [InlineData("patient", "", Resource.String.login_mandatory_credentials, false)]
        [InlineData("patient", "wrong", Resource.String.login_check_credentials, true)]
        public void MissingOrWrongCredentialsKeepTheLoginScreen(string username, string password, int message, bool requestSent)
        {
            App.Start(server.Url);
            App.Tap(Resource.Id.ecg_home_login);
            App.SignIn(username, password);
            // A refused sign-in ends with the "login failed" toast; missing credentials stop before any request.
            if (requestSent)
                Assert.True(Host.WaitFor(() => Host.Last<Toast>() != null));

            // Both cases leave a single dialog with the expected message. The toast check then
            // tells them apart: with an empty password requestSent is false, so no login_failed
            // toast may appear.
            Assert.Equal(App.Text(message), Host.Shown.OfType<Dialog>().Single().Message);
            Assert.Equal(requestSent, Host.Last<Toast>()?.Text == App.Text(Resource.String.login_failed));
            Assert.IsType<LoginActivity>(Host.Current);
            // Neither failure stores a username.
            Assert.Null(PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_USERNAME));
        }

        [Fact]
        public void WithSavedCredentialsStartSignsInByItselfAndOfflineWhenTheServerIsDown()
        {
            // A separate server is started only for this test so it can be shut down without
            // touching the shared fixture; SpinUntil allows it up to 10 seconds to start.
            Microsoft.AspNetCore.Builder.WebApplication own = null;
            Task.Run(async () => own = await ServerStandIn.StartAsync());
            Assert.True(SpinWait.SpinUntil(() => own != null, 10000));
            var url = ServerStandIn.BaseUrl(own);
            // On the first run SavedPatient stores patient/patient before launch, so Start signs
            // in against the live server.
            App.Start(url, SavedPatient);
            StartEcg();
            Assert.Equal("Mario", UserHelper.CurrentUser.FirstName);

            // The server is disposed and the test waits for that to finish. The app then restarts
            // on the same data directory, so this second sign-in can only use what the first run
            // kept.
            var stopping = own.DisposeAsync().AsTask();
            Assert.True(Host.WaitFor(() => stopping.IsCompleted));
            App.Start(url, dataDir: Host.DataDir);
            StartEcg();
            Assert.Equal("Mario", UserHelper.CurrentUser.FirstName);

            // Offline, credentials other than the saved ones are refused: the server is not available.
            UIHelper.ShowLoginActivity(Host.Current);
            // Lets the login screen open before credentials are typed into it.
            Host.RunUntilIdle();
            App.SignIn("patient", "wrong");
            // Offline, the refusal shows as a Snackbar with server_unavailable rather than the
            // login_failed toast seen online.
            Assert.True(Host.WaitFor(() => Host.Last<Android.Support.Design.Widget.Snackbar>() != null));
            Assert.Equal(App.Text(Resource.String.server_unavailable), Host.Last<Android.Support.Design.Widget.Snackbar>().Text);
        }

        [Theory]
        [InlineData("doctor1", null, "Cardiologia Nord")]
        [InlineData("doctor2", 1, "Cardiologia Sud")]
        // A working group kept from an earlier session, not one of his: OK without a pick takes the first.
        [InlineData("doctor2", -1, "Cardiologia Nord")]
        // A doctor in no group confirms the empty choice and works without one.
        [InlineData("doctor3", -1, null)]
        public void ADoctorSignsInToHisWorkingGroup(string doctor, int? pick, string group)
        {
            // doctor3 is added only when absent, so whichever case runs first adds it once; the
            // lock guards a store the server also reads.
            lock (server.Store)
                if (server.Store.FindUserByName("doctor3") == null)
                    server.Store.Users.Add(JsonNode.Parse(@"{""id"": ""doctor-3"", ""username"": ""doctor3"", ""password"": ""doctor3"", ""type"": ""DOCTOR"",
                        ""roles"": [{""id"": ""role-doctor"", ""name"": ""ROLE_DOCTOR""}], ""firstName"": ""Carla"", ""lastName"": ""Blu"", ""userGroups"": []}").AsObject());
            // A negative pick starts straight on the login screen with a working group already set
            // before sign-in. The other cases go through App.SignInFromLogin.
            if (pick < 0)
            {
                App.Start(server.Url, () => UserHelper.CurrentWorkingGroup = new UserGroup { Id = "elsewhere", Name = "Cardiologia Ovest" }, activity: typeof(LoginActivity));
                App.SignIn(doctor, doctor);
            }
            else
                App.SignInFromLogin(server.Url, doctor, doctor);

            if (pick != null)
            {
                Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Items != null));
                // doctor2 is offered both groups. doctor3, whose userGroups is empty, gets a
                // dialog with no items. doctor1's case never reaches this block.
                Assert.Equal(group == null ? new string[0] : new[] { "Cardiologia Nord", "Cardiologia Sud" }, Host.Last<Dialog>().Items);
                if (pick >= 0)
                    Host.Last<Dialog>().PickItem(pick.Value);
                // OK is pressed in every dialog case, with or without a pick; doctor2 with pick 1
                // ends in Cardiologia Sud.
                Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
            }

            Assert.True(Host.WaitFor(() => Host.Current is HomeActivity));
            Assert.Equal(group, UserHelper.CurrentWorkingGroup?.Name);
            Assert.Equal(doctor, UserHelper.CurrentDoctor.Username);
        }

        [Fact]
        public void SigningOutFromTheLauncherClearsCredentialsAndSession()
        {
            App.Start(server.Url, SavedPatient);
            // Once the ranges match the store, the automatic sign-in has finished and the logout
            // button can be used.
            Assert.True(Host.WaitFor(() => SharedData.Ranges.Count == server.Store.Ranges.Count));

            App.Tap(Resource.Id.ecg_home_logout);
            Assert.Equal(App.Text(Resource.String.logout_question), Host.Last<Dialog>().Message);
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
            // Runs the work triggered by confirming before the stored credentials and session are
            // checked.
            Host.RunUntilIdle();

            Assert.Null(PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_USERNAME));
            Assert.Null(UserHelper.CurrentUser);
            Assert.Equal(ViewStates.Visible, App.View<Button>(Resource.Id.ecg_home_login).Visibility);
            Assert.Equal(ViewStates.Gone, App.View<Button>(Resource.Id.ecg_home_logout).Visibility);
            // A request made after sign-out must fail as unauthorized, showing the session was
            // dropped and not only the stored credentials.
            var ping = Services.GetContentAsync("ping");
            Host.WaitFor(() => ping.IsCompleted);
            Assert.True(UserHelper.IsUnauthorized(ping.Exception?.InnerException));
        }

        [Fact]
        public void SignedInTheLauncherLoadsTheServerRangesSortedAndKeepsThemOffline()
        {
            // Reverses every range's items in the store, so the app receives them in descending
            // order and any ascending order must come from the app. The copy is needed because
            // items are cleared before being re-added.
            lock (server.Store)
                foreach (var items in server.Store.Ranges.Select(r => r["rangeItems"].AsArray()))
                {
                    var reversed = items.Reverse().ToList();
                    items.Clear();
                    reversed.ForEach(items.Add);
                }
            App.Start(server.Url, SavedPatient);

            Assert.True(Host.WaitFor(() => SharedData.Ranges.Count == server.Store.Ranges.Count));
            var ecg = SharedData.Ranges.Single(r => r.MeasurementType.Id == Store.EcgBpmTypeId);
            // The ECG bpm range arrives with minimums 0, 60 and 91, back in ascending order.
            Assert.Equal(new[] { 0m, 60m, 91m }, ecg.RangeItems.Select(i => i.Min));
            Assert.All(SharedData.Ranges, r => Assert.Equal(r.RangeItems.OrderBy(i => i.Min).Select(i => i.Min), r.RangeItems.Select(i => i.Min)));
            // The ranges saved under RANGES must carry the same ids and the same sorted items for
            // use offline.
            var offline = OfflineHelper.Get<List<Range>>("RANGES");
            Assert.Equal(SharedData.Ranges.Select(r => r.Id), offline.Select(r => r.Id));
            Assert.Equal(new[] { 0m, 60m, 91m }, offline.Single(r => r.Id == ecg.Id).RangeItems.Select(i => i.Min));
        }
    }
}
