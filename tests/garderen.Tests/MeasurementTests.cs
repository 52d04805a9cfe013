/*
 * UI tests for scalar measurements: Bluetooth LE sensors, manual entry, the dashboard, the
 * category screen, the history and the offline queue, run against the fixture server, whose Store
 * the tests seed and read directly. Types maps short names to measurement type ids, so strings
 * such as "sys=128 dia=82" can become type-id-to-decimal dictionaries through Values or be typed
 * into rows through EnterByHand. Post adds measurements in the server's JSON shape and Newest
 * reads the latest one back, both under the store lock because the server uses the store from
 * other threads. Measure puts a simulated peripheral in range and pushes hex packets, and Shown
 * reads what the measurement screen lists. Off runs server start and stop away from the app's UI
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Devices;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Adapters;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Server;
using Xunit;

namespace garderen.Tests
{
    public class MeasurementTests : IClassFixture<ServerFixture>
    {
        /// <summary>Measurement type ids by a short name.</summary>
        static readonly Dictionary<string, string> Types = new()
        {
            ["sys"] = "491998cc-8b4f-4e84-8c51-1c2485fb1846", ["dia"] = "3d5837ed-5959-4f93-bcd5-7b767a313bb3", ["pulse"] = "fb84197c-b83e-451e-afd1-68ad04c1b7e7",
            ["map"] = "3849fbd7-b09b-47f4-959f-32ff71a23661", ["temp"] = "6b5d01f7-38ff-4c33-b24b-655c39e5d3d2", ["weight"] = "59f103ff-cc6c-4d6c-b210-f00f5eda129c",
            ["fat"] = "fb8c424d-ce03-4201-a76e-fa75a8281550", ["bone"] = "fc8704f3-6b31-4239-855c-69bae7571e35", ["water"] = "8c0a50da-a074-49f8-bdc4-bcbc88b2f87a",
            ["spo2"] = "d7bf4f57-31d0-4253-ac62-ba21464e8a03", ["oxpulse"] = "7e42d196-48c4-489b-90ea-a317820bd2cf", ["glucose"] = "79185c9e-2b6c-4367-9f5c-6d68789349e2",
            ["chol"] = "e63f6e2c-9f22-4c57-8c50-7f7bd0f5dee7", ["height"] = "bb4b1c95-89ba-4795-a497-3a2e5b4b2605",
            ["visceral"] = "e1c2579e-f305-484c-9d6e-6f71984de41d", ["bmr"] = "41f17186-afe2-4227-b13d-23ebe147d56d",
        };

        /// <summary>
        /// The shared fixture server. Data accumulates in its Store across tests, so counts here
        /// are taken relative to what is already there.
        /// </summary>
        readonly ServerFixture server;

        public MeasurementTests(ServerFixture server) => this.server = server;

        /// <summary>Signs a patient in from the login screen and waits for the dashboard to load.</summary>
        internal static void SignIn(string url, string user, string password)
        {
            // Both the dashboard activity and the end of its load, marked by the progress bar
            // going to Gone, are awaited.
            App.SignInFromLogin(url, user, password);
            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity && App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));
        }

        /// <summary>
        /// Waits for the current screen's progress bar to hide, the sign that its load has
        /// finished.
        /// </summary>
        static void Idle() => Assert.True(Host.WaitFor(() => App.View<ProgressBar>(Resource.Id.progressBar).Visibility == ViewStates.Gone));

        /// <summary>From the dashboard: the categories grid, then the category with this code.</summary>
        static void OpenCategory(string code)
        {
            // The row is found by the category's code in the adapter's list, not by a fixed
            // position. RunUntilIdle lets the click open the category screen, and Idle waits for
            // its load.
            App.Tap(Resource.Id.home_measurementCategories);
            var grid = App.View<RecyclerView>(Resource.Id.measurementCategories_recyclerView);
            var adapter = (MeasurementCategoryAdapter)grid.GetAdapter();
            grid.BindItem(adapter.MeasurementCategories.FindIndex(c => c.Code == code)).ItemView.PerformClick();
            Host.RunUntilIdle();
            Idle();
        }

        /// <summary>
        /// Single throws unless exactly one loaded category has the code.
        /// </summary>
        static MeasurementCategory Category(string code) => SharedData.MeasurementCategories.Single(c => c.Code == code);

        /// <summary>Types the values ("sys=128 dia=82") in the manual-entry rows and taps Save.</summary>
        static void EnterByHand(string code, string values)
        {
            App.Tap(Resource.Id.measurementCategory_addMeasurement);
            var rows = App.View<LinearLayout>(Resource.Id.addMeasurement_linearLayout);
            // The input rows follow the order of the category's scalar types, so a type's index in
            // this list is its row's index.
            var types = SharedData.GetScalarMeasurementTypesByCategory(Category(code));
            // Each name=value pair is split on '='. An empty values string fills nothing and still
            // taps Save, which the mandatory-field cases rely on.
            foreach (var pair in values.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(v => v.Split('=')))
                rows.GetChildAt(types.FindIndex(t => t.Id == Types[pair[0]])).FindViewById<EditText>(Resource.Id.measurementValueEdit_value).Text = pair[1];
            App.Tap(Resource.Id.addMeasurement_save);
        }

        /// <summary>
        /// The server's id for the account with that user name, read under the store lock.
        /// </summary>
        static string PatientId(Store store, string user) { lock (store) return Store.Id(store.FindUserByName(user)); }

        /// <summary>A measurement as the server keeps it, for a patient: values "sys=128 dia=82".</summary>
        static void Post(Store store, string patientId, string code, DateTimeOffset date, string values)
        {
            // The JSON shape the server stores: a formatted date, the patient by id, the category
            // by code, and one value object per type id.
            var m = new JsonObject
            {
                ["date"] = Store.FormatDate(date), ["patient"] = new JsonObject { ["id"] = patientId },
                ["measurementCategory"] = new JsonObject { ["code"] = code },
                ["measurementValues"] = new JsonArray(Values(values).Select(v => (JsonNode)new JsonObject { ["value"] = v.Value, ["measurementType"] = new JsonObject { ["id"] = v.Key } }).ToArray()),
            };
            lock (store)
            {
                // ResolveMeasurement, called with fresh set, must return null for the new
                // measurement before it is added to the store directly.
                Assert.Null(store.ResolveMeasurement(m, null, fresh: true));
                store.Measurements.Add(m);
            }
        }

        /// <summary>The values (type id to value) of the newest measurement of a patient in a category.</summary>
        static Dictionary<string, decimal> Newest(Store store, string patientId, string code)
        {
            // Filters by patient id and category code and takes the latest by date. With no match
            // the null-conditional chain returns null instead of a dictionary.
            lock (store)
                return store.Measurements.Where(m => Store.Id(m["patient"]) == patientId && Store.Str(m["measurementCategory"]["code"]) == code)
                    .OrderBy(Store.DateOf).LastOrDefault()?["measurementValues"].AsArray()
                    .ToDictionary(v => Store.Id(v["measurementType"]), v => (decimal)v["value"]);
        }

        /// <summary>
        /// Counts the measurements of every patient, so tests compare the count before and after a
        /// step rather than against a fixed number.
        /// </summary>
        static int Count(Store store) { lock (store) return store.Measurements.Count; }

        /// <summary>Runs server work off the app's UI thread and waits for it.</summary>
        internal static T Off<T>(Func<Task<T>> work)
        {
            // Task.Run moves the work to the pool. If it does not finish within 15 s the assertion
            // fails, and any fault surfaces when Result is read.
            var task = Task.Run(work);
            Assert.True(SpinWait.SpinUntil(() => task.IsCompleted, 15000));
            return task.Result;
        }

        /// <summary>
        /// Parses space-separated hex byte pairs, so "00 40" gives the bytes 0x00 and 0x40.
        /// </summary>
        static byte[] Hex(string hex) => hex.Split(' ').Select(b => Convert.ToByte(b, 16)).ToArray();

        /// <summary>
        /// From the category screen, starts the Bluetooth measurement with a stand-in sensor of the
        /// category's service in range, and pushes the packets ("x10" after a packet repeats it;
        /// packets joined by "," come before the app's UI thread runs).
        /// </summary>
        static void Measure(string code, string packets)
        {
            // The category code selects the LE service and characteristic the app looks for. The
            // TEMP characteristic indicates; the others notify.
            var service = BluetoothHelper.BluetoothServiceByMeasurementCategory(code);
            var characteristic = BluetoothHelper.BluetoothCharacteristicByMeasurementCategory(code);
            var sensor = BluetoothHost.AddLePeripheral("Sensor " + code, "00:1A:7D:DA:71:13", new LeService(service,
                new LeCharacteristic(characteristic, code == "TEMP" ? GattProperty.Indicate : GattProperty.Notify)));
            App.Tap(Resource.Id.measurementCategory_startMeasurement);
            // Pushing starts only after the app has subscribed to the characteristic.
            Assert.True(Host.WaitFor(() => sensor.IsSubscribed(characteristic)));
            // "A x10" pushes packet A ten times, and "A, B x10" pushes A and B back to back ten
            // times. RunUntilIdle follows each '|' group, so packets in one group all arrive
            // before the UI thread runs.
            foreach (var packet in packets.Split('|'))
            {
                var parts = packet.Split('x');
                for (int i = 0; i < (parts.Length > 1 ? int.Parse(parts[1]) : 1); i++)
                    foreach (var together in parts[0].Split(','))
                        sensor.Push(characteristic, Hex(together.Trim()));
                Host.RunUntilIdle();
            }
        }

        /// <summary>
        /// Values are rounded to two places to match the expected strings, and an adapter without
        /// values gives an empty dictionary.
        /// </summary>
        static Dictionary<string, decimal> Shown() =>
            ((MeasurementValueAdapter)App.View<RecyclerView>(Resource.Id.startMeasurement_recyclerView).GetAdapter()).MeasurementValues?
                .ToDictionary(v => v.MeasurementType.Id, v => Math.Round(v.Value, 2)) ?? new Dictionary<string, decimal>();

        /// <summary>"sys=128 dia=82" as type id to value.</summary>
        static Dictionary<string, decimal> Values(string values) => values.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(v => v.Split('=')).ToDictionary(v => Types[v[0]], v => decimal.Parse(v[1], CultureInfo.InvariantCulture));

        /// <summary>
        /// TEMP also brings a heart-rate band into range first, and SPO2 starts with Bluetooth off.
        /// Values from a sensor are saved through the dashboard flow.
        /// </summary>
        [Theory]
        [InlineData("TEMP", "00 70 01 00 FF", "temp=36.8", false, true)]
        [InlineData("SPO2", "81 48 61 05 x10", "oxpulse=72 spo2=97", true)]
        [InlineData("BLPR", "00 40|00 96|04 00 80 00 52 00 61 00 42", "sys=128 dia=82 pulse=66")]
        [InlineData("WGHT", "00 01 A3 AF 1C 52 05 DC 1E 0F A0 09 16 44 06 A4 x10", "weight=72.5 fat=15 visceral=9")]
        public void ASensorMeasuresAndTheResultIsSaved(string code, string packets, string expected, bool bluetoothOff = false, bool bandFirst = false)
        {
            SignIn(server.Url, "patient", "patient");
            OpenCategory(code);
            // With Bluetooth off, the user allows the system's request to turn it on.
            BluetoothHost.Enabled = !bluetoothOff;
            BluetoothHost.AllowsEnable = true;
            // A heart rate band, without the category's service, is found first: it is tried, then let go.
            var band = bandFirst ? BluetoothHost.AddLePeripheral("Band", "00:1A:7D:DA:71:14", new LeService("0000180d-0000-1000-8000-00805f9b34fb",
                new LeCharacteristic("00002a37-0000-1000-8000-00805f9b34fb", GattProperty.Notify))) : null;
            Measure(code, packets);
            Assert.True(Host.WaitFor(() => App.View<Button>(Resource.Id.startMeasurement_save).Visibility == ViewStates.Visible));
            // By the end the band must be disconnected, no dialog may be open, and the result
            // panel must be visible.
            Assert.False(band?.IsConnected ?? false);
            Assert.Null(Host.Last<Dialog>());
            Assert.Equal(ViewStates.Visible, App.View<RelativeLayout>(Resource.Id.startMeasurement_layout_measurement).Visibility);
            // Subset allows extra shown values, such as map, as long as every expected pair
            // appears.
            Assert.Subset(Shown().ToHashSet(), Values(expected).ToHashSet());

            App.Tap(Resource.Id.startMeasurement_save);
            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity));
            // The saved values are read back from the server and rounded to two places before
            // comparing.
            var saved = Newest(server.Store, PatientId(server.Store, "patient"), code);
            Assert.All(Values(expected), v => Assert.Equal(v.Value, Math.Round(saved[v.Key], 2)));
            if (code == "WGHT")
            {
                // Mario Rossi: male, 175 cm, born on 12 May 1970.
                var age = DateTime.Today.Year - 1970 - (DateTime.Today < new DateTime(DateTime.Today.Year, 5, 12) ? 1 : 0);
                // Age is counted in full years today, one less while 12 May is still ahead this
                // year. The saved bmr must equal 13.75 × weight + 5 × height − 6.76 × age + 66
                // exactly; with 72.5 and 175 that is 996.875 + 875 + 66 = 1937.875 less 6.76 ×
                // age.
                Assert.Equal(13.75m * 72.5m + 5m * 175 - 6.76m * age + 66m, saved[Types["bmr"]]);
            }
        }

        /// <summary>With location off, a scan waits for it: the user is asked to turn it on, whether or not the app held the location permission before.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void WithLocationOffTheScanAsksToTurnItOn(bool grantedBefore)
        {
            SignIn(server.Url, "patient", "patient");
            OpenCategory("TEMP");
            // Location is off. grantedBefore true leaves GrantedPermissions null and false sets an
            // empty set, and in both cases the enable-location dialog must already be showing
            // right after the tap.
            LocationHost.On = false;
            Host.GrantedPermissions = grantedBefore ? null : new HashSet<string>();
            App.Tap(Resource.Id.measurementCategory_startMeasurement);

            Assert.Equal(App.Text(Resource.String.enable_location_service), Host.Last<Dialog>()?.Message);
        }

        /// <summary>The parsers' byte rules, for a user who weighs in pounds: the values they give, none while unfinished.</summary>
        [Theory]
        [InlineData("TEMP", "05 DA 03 00 FF 02", "temp=37")]
        [InlineData("SPO2", "81 48 61 05 x5|81 FF 7F 00|81 49 62 05 x9", "")]
        [InlineData("SPO2", "81 48 61 05 x5|81 FF 7F 00|81 49 62 05 x10", "oxpulse=73 spo2=98")]
        [InlineData("SPO2", "81 48 61 05, 80 0A 0B 0C 0D 0E 0F 10 11 12 13 x10", "oxpulse=72 spo2=97")]
        [InlineData("BLPR", "00 40|00 96", "")]
        [InlineData("BLPR", "05 00 10 00 0B 00 00 00 3C", "sys=120.01 dia=82.51 pulse=60")]
        [InlineData("BLPR", "00 00 80 00 52 00 61", "sys=128 dia=82")]
        [InlineData("WGHT", "00 00 00 C8 x10", "weight=20")]
        [InlineData("WGHT", "00 01 A3 AF 1C 52 FF 00 1E 0F A0 09 16 44 06 A4 x10", "weight=72.5 fat=0 bone=3 water=57")]
        [InlineData("GLCS", "00 00 5A 00 C8", "glucose=5 chol=5.18")]
        [InlineData("GLCS", "01 00 05 00 00", "glucose=5")]
        public void TheParsersReadTheirBytes(string code, string packets, string expected)
        {
            SignIn(server.Url, "anna.rossini", "anna");
            // Pounds are chosen after signing in and before the category opens.
            UserPreferences.Instance.WeightUnit = WeightUnits.Lb;
            OpenCategory(code);
            Measure(code, packets);

            var values = Values(expected);
            // Save shows only when a result is complete. Cases expecting nothing, such as the SPO2
            // run with nine repeats instead of ten, must leave it hidden.
            Assert.Equal(values.Count > 0 ? ViewStates.Visible : ViewStates.Gone, App.View<Button>(Resource.Id.startMeasurement_save).Visibility);
            var shown = Shown();
            // Each expected value must be shown exactly after rounding; a type that is not shown
            // makes the indexer throw.
            Assert.All(values, v => Assert.Equal(v.Value, shown[v.Key]));
            // For glucose and blood pressure no type beyond the expected ones may be shown, map
            // aside, so a BLPR case that expects only sys and dia must show no pulse.
            if (code is "GLCS" or "BLPR")
                Assert.Equal(values.Keys.OrderBy(k => k), shown.Keys.Except(new[] { Types["map"] }).OrderBy(k => k));
        }

        [Fact]
        public void TheDashboardShowsTheLastValueOfEachCategoryColouredByItsRange()
        {
            // Posted five minutes ago, so it is the newest blood pressure on this account's
            // dashboard.
            Post(server.Store, PatientId(server.Store, "luca.bianchi"), "BLPR", DateTimeOffset.UtcNow.AddMinutes(-5), "sys=152 dia=80 pulse=50");
            SignIn(server.Url, "luca.bianchi", "luca");

            var list = App.View<RecyclerView>(Resource.Id.home_recyclerView);
            // The card is found by category code, because other categories' cards may come first.
            var card = list.BindItem(((MeasurementAdapter)list.GetAdapter()).Measurements.FindIndex(m => m.MeasurementCategory.Code == "BLPR")).ItemView;
            var values = Enumerable.Range(0, 3).Select(i => card.FindViewById<LinearLayout>(Resource.Id.measurement_values_layout)
                .GetChildAt(i).FindViewById<TextView>(Resource.Id.measurement_subview_value)).ToList();
            Assert.Equal(new[] { "152", "80", "50" }, values.Select(v => v.Text));
            // The alpha byte is masked off and the colour written as six lowercase hex digits: sys
            // 152 in cc0000, dia 80 in 009900 and pulse 50 in 0000cc.
            Assert.Equal(new[] { "cc0000", "009900", "0000cc" }, values.Select(v => (v.CurrentTextColor & 0xFFFFFF).ToString("x6")));
        }

        [Fact]
        public void ACategoryShowsItsLatestValuesOnTheirRangesAndKeepsSixMonthsOfHistoryOffline()
        {
            var anna = PatientId(server.Store, "anna.rossini");
            // Five blood pressures 250, 100, 70, 40 and 10 days old, with sys = 100 + days: 350,
            // 200, 170, 140 and 110.
            foreach (var days in new[] { 250, 100, 70, 40, 10 })
                Post(server.Store, anna, "BLPR", DateTimeOffset.UtcNow.AddDays(-days), $"sys={100 + days} dia=70 pulse=65");
            // A page size of 2 makes the app fetch the data over several pages. The finally block
            // restores 20 so later tests see the usual size.
            lock (server.Store) server.Store.PageSize = 2;
            try
            {
                SignIn(server.Url, "anna.rossini", "anna");
                OpenCategory("BLPR");
            }
            finally { lock (server.Store) server.Store.PageSize = 20; }

            var list = App.View<RecyclerView>(Resource.Id.measurementCategory_recyclerView);
            // The latest value, 110 from 10 days ago, is shown in green with its range bar.
            Assert.Equal(110m, ((MeasurementValueAdapter)list.GetAdapter()).MeasurementValues.Single(v => v.MeasurementType.Id == Types["sys"]).Value);
            var row = list.BindItem(0).ItemView;
            var bar = row.FindViewById<RelativeLayout>(Resource.Id.measurementValue_rangeItemsLayout);
            Assert.Equal(("110", "009900"), (row.FindViewById<TextView>(Resource.Id.measurementValue_value).Text, (row.FindViewById<TextView>(Resource.Id.measurementValue_value).CurrentTextColor & 0xFFFFFF).ToString("x6")));
            Assert.Equal((ViewStates.Visible, true), (bar.Visibility, bar.ChildCount > 3));
            // The offline copy keeps six months, oldest first, and the 250-day value is left out.
            var history = OfflineHelper.Get<List<Measurement>>($"LAST_MEASUREMENTS_BY_CATEGORY_{Category("BLPR").Id}_AND_USER_{anna}");
            Assert.Equal(new[] { 200m, 170m, 140m, 110m }, history.Select(m => m.MeasurementValues.Single(v => v.MeasurementType.Id == Types["sys"]).Value));

            // The chart holds the six months; a touch on the latest point shows its value.
            var chart = App.View<OxyPlot.Xamarin.Android.PlotView>(Resource.Id.measurementCategory_chart);
            var sys = chart.Model.Series.OfType<OxyPlot.Series.LineSeries>().Single(l => (string)l.Tag == Types["sys"]);
            Assert.Equal(new[] { 200.0, 170, 140, 110 }, sys.Points.Select(p => p.Y));
            // The screen position of the latest point; a down followed by an up there makes a tap
            // that opens the details dialog.
            var at = sys.Transform(sys.Points.Last());
            foreach (var action in new[] { MotionEventActions.Down, MotionEventActions.Up })
                chart.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, (float)at.X, (float)at.Y, MetaKeyStates.None));
            Assert.Equal(App.Text(Resource.String.measurement_details), Host.Last<Dialog>().Title);
            Assert.Contains(": 110 mmHg", Host.Last<Dialog>().Message);
            // A far drag that slows down before the finger lifts on the point is a pan, no tap.
            var shown = Host.Shown.Count;
            foreach (var (action, dx) in new[] { (MotionEventActions.Down, 0), (MotionEventActions.Move, 60), (MotionEventActions.Move, 1), (MotionEventActions.Move, 0), (MotionEventActions.Up, 0) })
                chart.DispatchTouchEvent(MotionEvent.Obtain(0, 0, action, (float)at.X + dx, (float)at.Y, MetaKeyStates.None));
            Assert.Equal(shown, Host.Shown.Count);

            // The history screen covers a year, newest first, so it also holds the 250-day value
            // of 350.
            Host.Current.SelectOptionsItem(Resource.Id.nav_history);
            Idle();
            var year = ((MeasurementAdapter)App.View<RecyclerView>(Resource.Id.measurements_recyclerView).GetAdapter()).Measurements;
            Assert.Equal(new[] { 110m, 140m, 170m, 200m, 350m }, year.Select(m => m.MeasurementValues.Single(v => v.MeasurementType.Id == Types["sys"]).Value));
        }

        [Fact]
        public void TheHistoryIsFilteredByTheDatesPicked()
        {
            var luca = PatientId(server.Store, "luca.bianchi");
            foreach (var days in new[] { 300, 45, 20, 3 })
                Post(server.Store, luca, "TEMP", DateTimeOffset.UtcNow.AddDays(-days), "temp=36.5");
            // Early on the first day picked and late on the last: both days count whole.
            Post(server.Store, luca, "TEMP", DateTime.Today.AddDays(-30).AddMinutes(1), "temp=36.6");
            Post(server.Store, luca, "TEMP", DateTime.Today.AddDays(-3).AddMinutes(-2), "temp=36.7");
            SignIn(server.Url, "luca.bianchi", "luca");
            App.Tap(Resource.Id.home_history);
            Idle();
            var list = App.View<RecyclerView>(Resource.Id.measurements_recyclerView);
            // Counts the account's measurements whose local date lies from from to to inclusive,
            // leaving out one category. Other tests may add to the same account, so the expected
            // count is taken from the store.
            int Expected(DateTime from, DateTime to, string uncheckedCode)
            {
                lock (server.Store)
                    return server.Store.Measurements.Count(m => Store.Id(m["patient"]) == luca && Store.Str(m["measurementCategory"]["code"]) != uncheckedCode
                        && Store.DateOf(m).LocalDateTime.Date >= from && Store.DateOf(m).LocalDateTime.Date <= to);
            }
            // The default range runs from a year ago to today.
            Assert.Equal(Expected(DateTime.Today.AddYears(-1), DateTime.Today, null), list.GetAdapter().ItemCount);

            void Pick(int field, DateTime date)
            {
                App.Tap(field);
                // DatePickerDialog counts months from 0, hence Month - 1.
                Host.Last<DatePickerDialog>().UpdateDate(date.Year, date.Month - 1, date.Day);
                Host.Last<DatePickerDialog>().PressButton(DialogButtonType.Positive);
                Idle();
                // The field must show the picked date as dd/MM/yyyy.
                Assert.Equal(date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture), App.View<EditText>(field).Text);
            }
            // From 30 to 4 days back. This includes the entry a minute after midnight 30 days ago,
            // the 20-day one, and the one two minutes before midnight 3 days ago, which falls on
            // day −4.
            var from = DateTime.Today.AddDays(-30);
            var to = DateTime.Today.AddDays(-4);
            Pick(Resource.Id.from_date_editText, from);
            Pick(Resource.Id.to_date_editText, to);
            Assert.Equal(Expected(from, to, null), list.GetAdapter().ItemCount);

            var categories = App.View<RecyclerView>(Resource.Id.recyclerView_categories);
            // Tapping the TEMP row unticks it, and the list must then drop the temperatures.
            categories.BindItem(((CheckableMeasurementCategoryAdapter)categories.GetAdapter()).MeasurementCategories.FindIndex(c => c.Code == "TEMP")).ItemView.PerformClick();
            Idle();
            Assert.Equal(Expected(from, to, "TEMP"), list.GetAdapter().ItemCount);
        }

        [Fact]
        public void BackOnTheCategoriesATapOpensTheCategoryShownAfterOneIsHiddenInThePreferences()
        {
            SignIn(server.Url, "patient", "patient");
            OpenCategory("TEMP");
            // The user unticks blood pressure in the preferences and goes back without saving.
            Host.Current.FindViewById<Android.Support.Design.Widget.NavigationView>(Resource.Id.nav_view).SelectItem(Resource.Id.nav_preferences);
            Host.RunUntilIdle();
            var preferences = App.View<RecyclerView>(Resource.Id.preferences_recyclerView);
            preferences.BindItem(((CheckableMeasurementCategoryAdapter)preferences.GetAdapter()).MeasurementCategories.FindIndex(c => c.Code == "BLPR")).ItemView.PerformClick();
            Host.Current.OnBackPressed();
            Host.RunUntilIdle();
            Host.Current.OnBackPressed();
            Host.RunUntilIdle();

            // The grid must be rebuilt without BLPR, and the TEMP row found in it must open TEMP,
            // as the toolbar title shows.
            var grid = App.View<RecyclerView>(Resource.Id.measurementCategories_recyclerView);
            var shown = ((MeasurementCategoryAdapter)grid.GetAdapter()).MeasurementCategories;
            Assert.DoesNotContain(shown, c => c.Code == "BLPR");
            grid.BindItem(shown.FindIndex(c => c.Code == "TEMP")).ItemView.PerformClick();
            Host.RunUntilIdle();
            Assert.Equal(Category("TEMP").TranslatedName, App.View<TextView>(Resource.Id.toolbar_title).Text);
        }

        [Fact]
        public void BloodPressureIsEnteredByHand()
        {
            SignIn(server.Url, "patient", "patient");
            OpenCategory("BLPR");
            EnterByHand("BLPR", "sys=128 dia=82 pulse=66");

            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity));
            Assert.Equal(App.Text(Resource.String.measurement_save_completed), Host.Last<Toast>().Text);
            var saved = Newest(server.Store, PatientId(server.Store, "patient"), "BLPR");
            // map is derived: (128 + 2 × 82) / 3 = 292 / 3 ≈ 97.33.
            Assert.Equal(new[] { 128m, 82m, 66m, 97.33m }, new[] { "sys", "dia", "pulse", "map" }.Select(t => Math.Round(saved[Types[t]], 2)));
        }

        /// <summary>The mandatory fields of a category (none, OR, AND) and the outer range: the message shown and nothing sent, or saved (0).</summary>
        [Theory]
        [InlineData("BLPR", "sys=128 pulse=66", Resource.String.measurement_all_mandatory_fields_error)]
        [InlineData("GLCS", "chol=5.1", 0)]
        [InlineData("GLCS", "", Resource.String.measurement_one_mandatory_field_error)]
        [InlineData("HGHT", "height=172", 0)]
        [InlineData("HGHT", "", Resource.String.measurement_need_one_field_error)]
        [InlineData("TEMP", "temp=46", Resource.String.measurement_value_invalid)]
        public void ManualEntryRules(string code, string values, int message)
        {
            SignIn(server.Url, "anna.rossini", "anna");
            OpenCategory(code);
            var before = Count(server.Store);
            EnterByHand(code, values);
            Idle();

            // A message of 0 means a save: the dashboard returns and one measurement is added.
            // Otherwise the text must appear as the dialog's message or title and the count stays
            // the same. Blood pressure needs every field, glucose any one, height its one field,
            // and 46 lies outside the temperature's outer range.
            if (message == 0)
                Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity));
            else
                Assert.Contains(App.Text(message), new[] { Host.Last<Dialog>().Message, Host.Last<Dialog>().Title });
            Assert.Equal(before + (message == 0 ? 1 : 0), Count(server.Store));
        }

        [Fact]
        public void AValueOutOfRangeInTheUsersUnitSendsAnOutOfRangeRecord()
        {
            SignIn(server.Url, "patient", "patient");
            // With Fahrenheit chosen, 102.2 °F is (102.2 − 32) × 5 / 9 = 39 °C, the value the
            // server must store and also the one in its out-of-range record.
            UserPreferences.Instance.TemperatureUnit = TemperatureUnits.F;
            OpenCategory("TEMP");
            EnterByHand("TEMP", "temp=102.2");

            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity));
            Assert.Equal(39m, Newest(server.Store, PatientId(server.Store, "patient"), "TEMP")[Types["temp"]]);
            lock (server.Store)
            {
                var record = server.Store.OutOfRangeMeasurements.Last()["measurementValue"];
                Assert.Equal((Types["temp"], 39m), (Store.Id(record["measurementType"]), (decimal)record["value"]));
            }
        }

        [Fact]
        public void WithTheServerDownAMeasurementIsQueuedAndUploadedFromTheDashboardLater()
        {
            // A separate server is started so it can be stopped mid-test. A weight of 80, three
            // days old, is seeded in it under the account id read from the fixture's store.
            var down = Off(() => ServerStandIn.StartAsync());
            Post(ServerStandIn.GetStore(down), PatientId(server.Store, "patient"), "WGHT", DateTimeOffset.UtcNow.AddDays(-3), "weight=80");
            SignIn(ServerStandIn.BaseUrl(down), "patient", "patient");
            OpenCategory("WGHT");
            // The server is stopped after the category screen has loaded, so the save that follows
            // fails.
            Off(async () => { await down.DisposeAsync(); return true; });
            EnterByHand("WGHT", "weight=81.5");

            Assert.True(Host.WaitFor(() => Host.Current is PatientMainActivity));
            // The failure is shown in a snackbar. The measurement waits in the per-user queue, and
            // the category's cached list adds it after the seeded 80.
            Assert.Equal(App.Text(Resource.String.server_unavailable), Host.Last<Android.Support.Design.Widget.Snackbar>().Text);
            var patient = UserHelper.CurrentUser.Id;
            List<Measurement> Queue() => OfflineHelper.Get<List<Measurement>>($"MEASUREMENTS_TO_SAVE_BY_USER_{patient}");
            Assert.Equal(81.5m, Queue().Single().MeasurementValues[0].Value);
            var cached = OfflineHelper.Get<List<Measurement>>($"LAST_MEASUREMENTS_BY_CATEGORY_{Category("WGHT").Id}_AND_USER_{patient}");
            Assert.Equal(new[] { 80m, 81.5m }, cached.Select(m => m.MeasurementValues[0].Value));
            // A category not opened before shows, offline, the latest values the dashboard kept.
            Idle();
            // Two back presses lead from the category screen to the grid and then to the
            // dashboard; the strings only name the steps.
            foreach (var _ in new[] { "categories", "dashboard" })
            {
                Host.Current.OnBackPressed();
                Idle();
            }
            // BLPR was never opened, and with no server its sys of 128 must come from what the
            // dashboard loaded and kept.
            OpenCategory("BLPR");
            Assert.Equal(128m, ((MeasurementValueAdapter)App.View<RecyclerView>(Resource.Id.measurementCategory_recyclerView).GetAdapter())
                .MeasurementValues?.Single(v => v.MeasurementType.Id == Types["sys"]).Value);

            // A fresh server is started, and the app is restarted on it with the same data
            // directory so the queue survives, then signs in from the login screen. The finally
            // block stops this server even when an assertion fails.
            var up = Off(() => ServerStandIn.StartAsync());
            try
            {
                App.Start(ServerStandIn.BaseUrl(up), dataDir: Host.DataDir);
                UIHelper.ShowLoginActivity(Host.Current);
                Host.RunUntilIdle();
                App.SignIn("patient", "patient");
                // Signing in finds the queued measurement and asks whether to send it. Yes empties
                // the queue, and the new server must then hold 81.5.
                Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(Resource.String.measurements_to_save_question)));
                Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

                Assert.True(Host.WaitFor(() => Queue().Count == 0));
                Assert.Equal(81.5m, Newest(ServerStandIn.GetStore(up), patient, "WGHT")[Types["weight"]]);
            }
            finally { Off(async () => { await up.DisposeAsync(); return true; }); }
        }
    }
}
