/*
 * Feeds the USB ECG screens with packets written byte by byte and checks the review they open, and
 * separately tests the ECG parsers, the notch filter, the live drawing buffer and the rate
 * detection. Beat makes a periodic triangular lead. Packet and the four builders turn it into
 * 64-byte six-lead or twelve-lead frames in BinaryWriter's little-endian order. UsbHost.Attach
 * plugs in a dongle that the tests feed through Queue, or through a Responder that answers each
 * command; its Written list records every byte the app sent. EcgRulesTests reaches Beat and the
 * builders through the using static directive and starts the app in its constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Devices;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.View;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Helpers;
using garderen.Helpers;
using Xunit;
using static garderen.Tests.EcgTests;

namespace garderen.Tests
{
    public class EcgTests
    {
        /// <summary>
        /// The eight key bytes the app must write after a command header. The six-lead test
        /// compares the first command written against them, and the twelve-lead test repeats the
        /// same bytes inline.
        /// </summary>
        static readonly byte[] AccessKey = { 0xA0, 0x3A, 0x17, 0x89, 0x48, 0xF4, 0x1A, 0x12 };

        /// <summary>Lead II in raw counts at 1000 Hz: a 40 ms triangular QRS of 1000 counts per beat.</summary>
        internal static short Beat(int i, int bpm, int sps = 1000)
        {
            // p is the position within the current beat in milliseconds. The period in samples is
            // 60 × sps / bpm, and (i % period) × 1000 / sps converts the offset to milliseconds.
            // For bpm 75 and sps 1000 the period is 800 samples, so i = 810 gives p = 10. Because
            // of integer division, bpm should divide 60 × sps, or the period is cut short.
            int p = i % (60 * sps / bpm) * 1000 / sps;
            // Over the first 40 ms a triangle rises from 0 at p = 0 to 1000 at p = 20 and falls to
            // 50 at p = 39; for example p = 10 gives 1000 − 10 × 50 = 500. The rest of the beat is
            // 0.
            return (short)(p < 40 ? 1000 - Math.Abs(p - 20) * 50 : 0);
        }

        /// <summary>
        /// Every packet is exactly 64 bytes, with zeros left where a builder writes less. The
        /// MemoryStream over a fixed array cannot grow, so a builder that writes past 64 bytes
        /// throws.
        /// </summary>
        static byte[] Packet(Action<BinaryWriter> write)
        {
            var bytes = new byte[64];
            using (var writer = new BinaryWriter(new MemoryStream(bytes)))
                write(writer);
            return bytes;
        }

        /// <summary>
        /// Six-lead calibration layout: the header 2, 1, 0, 0, the doubles for leads II and III,
        /// two ushorts 0 and 5000, then rangeMax, a zero byte, averaging and the rate as a ushort,
        /// 30 bytes in all.
        /// </summary>
        internal static byte[] SixLeadCalibration(double coefII, double coefIII, ushort rangeMax, byte averaging, ushort rate) => Packet(w =>
        {
            w.Write(new byte[] { 2, 1, 0, 0 });
            w.Write(coefII); w.Write(coefIII); w.Write((ushort)0); w.Write((ushort)5000);
            w.Write(rangeMax); w.Write((byte)0); w.Write(averaging); w.Write(rate);
        });

        /// <summary>
        /// Six-lead data layout: the header 2, 2, control, 0, then 15 samples of leads II and III
        /// interleaved as shorts, which fills the 64 bytes exactly. The rules test shows that the
        /// parser takes no packet after the one whose control byte is 0.
        /// </summary>
        internal static byte[] SixLeadEcg(byte control, Func<int, short> ii, Func<int, short> iii) => Packet(w =>
        {
            w.Write(new byte[] { 2, 2, control, 0 });
            // ii and iii are called here, before Packet returns, with the index 0 to 14 within the
            // packet.
            for (int k = 0; k < 15; k++) { w.Write(ii(k)); w.Write(iii(k)); }
        });

        /// <summary>
        /// Twelve-lead calibration layout: 2, 1, rangeMax as a ushort, three zero bytes and the
        /// index set, then four doubles, kII and bII followed by 1.0 and 0.0, using 40 of the 64
        /// bytes.
        /// </summary>
        internal static byte[] TwelveLeadCalibration(ushort rangeMax, double kII, double bII, byte indexSet = 0) => Packet(w =>
        {
            w.Write(new byte[] { 2, 1 }); w.Write(rangeMax); w.Write(new byte[] { 0, 0, 0, indexSet });
            w.Write(kII); w.Write(bII); w.Write(1.0); w.Write(0.0);
        });

        /// <summary>
        /// Twelve-lead data layout: 2, 2, 1 and the buffer number, then three frames, each holding
        /// lead II, half of lead II as the next short, and 12 zero bytes, using 52 bytes. The
        /// parser relies on number to spot missing buffers.
        /// </summary>
        internal static byte[] TwelveLeadEcg(byte number, Func<int, short> ii) => Packet(w =>
        {
            w.Write(new byte[] { 2, 2, 1, number });
            for (int k = 0; k < 3; k++) { w.Write(ii(k)); w.Write((short)(ii(k) / 2)); w.Write(new byte[12]); }
        });

        /// <summary>
        /// The preferences are set before launch so the app starts with the USB device type and the
        /// chosen live or timed mode; also adds further setup at the same point.
        /// </summary>
        static Activity StartWithUsbEcg(Enable realTime, Action also = null) => App.Start(beforeLaunch: () =>
        {
            UserPreferences.Instance.EcgTypes = EcgTypes.Usb;
            UserPreferences.Instance.EcgShowRealTime = realTime;
            also?.Invoke();
        });

        /// <summary>
        /// Waits up to 20 s for the review to show a rate, then checks the rate and waits
        /// separately for the duration text.
        /// </summary>
        static void SeeReview(int bpm, int seconds)
        {
            Assert.True(Host.WaitFor(() => Host.Current is EcgActivity && !string.IsNullOrEmpty(App.View<TextView>(Resource.Id.ecg_bpm).Text), 20000));
            Assert.Equal(bpm.ToString(), App.View<TextView>(Resource.Id.ecg_bpm).Text);
            Assert.True(Host.WaitFor(() => App.View<TextView>(Resource.Id.ecg_duration).Text == $"{seconds} {App.Text(Resource.String.seconds)}"));
        }

        [Theory]
        [InlineData(EcgTypes.Usb, 4, Resource.String.ecg_instructions_4)]
        [InlineData(EcgTypes.Bluetooth, 7, Resource.String.ecg_instructions_7)]
        public void InstructionsShowFourStepsOrSevenForTheTwelveLeadDevice(EcgTypes type, int pages, int lastText)
        {
            // Next is tapped once per page, one more tap than the moves needed, and the pager must
            // still end on the last page with that page's title and text.
            App.Start(beforeLaunch: () => UserPreferences.Instance.EcgTypes = type);
            App.Tap(Resource.Id.ecg_home_instructions);

            Assert.IsType<EcgInstructionsActivity>(Host.Current);
            Assert.Equal(pages, App.View<TabLayout>(Resource.Id.tab_dots).TabCount);
            for (int i = 0; i < pages; i++)
                App.Tap(Resource.Id.button_next);
            Assert.Equal(pages - 1, App.View<ViewPager>(Resource.Id.pager).CurrentItem);
            Assert.Equal($"Step {pages}", App.View<TextView>(Resource.Id.ecg_instructions_title).Text);
            Assert.Equal(App.Text(lastText), App.View<TextView>(Resource.Id.ecg_instructions_text).Text);
        }

        [Theory]
        [InlineData(64)]
        // 512-byte transfers: the calibration fills one, each 64-byte ECG packet comes as a short one.
        [InlineData(512)]
        public void SixLeadTimedRecordingOfTenSecondsOpensTheReviewWithItsRateAndDuration(int maxPacketSize)
        {
            // maxPacketSize sets the dongle's largest transfer.
            StartWithUsbEcg(Enable.No);
            var dongle = UsbHost.Attach(EcgDongleBase.mVENDOR_ID, EcgDongleBase.mP6LEAD_PRODUCT_ID, maxPacketSize);
            // The calibration is padded with zeros to a whole transfer, so with 512 it fills one
            // transfer by itself, while each 64-byte data packet arrives as a short transfer.
            var transfers = new List<byte[]> { SixLeadCalibration(1, 1, 1000, 1, 1000).Concat(new byte[maxPacketSize - 64]).ToArray() };
            // 1000 packets of 15 samples make 15 s at the 1000 per second the calibration sets,
            // more than the 10 s recording keeps. Lead III is half of lead II. The lambdas read
            // the loop variable i, which works because SixLeadEcg calls them before i changes.
            for (int i = 0; i < 15000; i += 15)
                transfers.Add(SixLeadEcg(1, k => Beat(i + k, 75), k => (short)(Beat(i + k, 75) / 2)));
            dongle.Responder = command =>
            {
                // Nothing is sent until the app writes a command whose third byte is 0x0F; then
                // every transfer is queued at once. Returning null gives that command no direct
                // reply.
                if (command[2] == 0x0F)
                    transfers.ForEach(dongle.Queue);
                return null;
            };

            App.Tap(Resource.Id.ecg_home_start);
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(Resource.String.question_ecg_duration)));
            // Positive answers the duration question, and the timed recording then runs on the
            // queued transfers.
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

            SeeReview(75, 10);
            // The first command written must be 2, 5, 0x0F, 0 followed by the access key, 12 bytes
            // in all.
            Assert.Equal(new byte[] { 2, 5, 0x0F, 0 }.Concat(AccessKey), dongle.Written.Take(12));
        }

        [Fact]
        public void TwelveLeadLiveRecordingOpensTheReviewWithItsRateAndDuration()
        {
            StartWithUsbEcg(Enable.Yes);
            var dongle = UsbHost.Attach(EcgDongleBase.mVENDOR_ID, EcgDongleBase.mP12LEAD_PRODUCT_ID);
            // A packet cut short comes before the recording; the live trace goes on without it.
            dongle.Queue(new byte[] { 2, 2 });

            App.Tap(Resource.Id.ecg_home_start);
            // The live screen gets up to 10 s to show its start button.
            Assert.True(Host.WaitFor(() => Host.Current is EcgRealTimeUsbActivity
                && App.View<Button>(Resource.Id.start_record_button).Visibility == Android.Views.ViewStates.Visible, 10000));
            App.Tap(Resource.Id.start_record_button);
            // The dongle sends its three calibration packets back to back.
            foreach (byte set in new byte[] { 0, 1, 2 })
                dongle.Queue(TwelveLeadCalibration(200, 1, 0, set));
            // 4000 packets of three samples make 12 s at 1000 per second. The buffer number counts
            // from 1, and the byte cast wraps 255 to 0, so the numbers stay consecutive across the
            // wrap, a case the rules test also covers.
            for (int i = 0; i < 12000; i += 3)
                dongle.Queue(TwelveLeadEcg((byte)(i / 3 + 1), k => Beat(i + k, 60)));
            var stop = App.View<Button>(Resource.Id.stop_record_button);
            // The stop button and a live rate of 60 must both appear, each within 15 s, before
            // recording is stopped.
            Assert.True(Host.WaitFor(() => stop.Visibility == Android.Views.ViewStates.Visible, 15000));
            Assert.True(Host.WaitFor(() => App.View<TextView>(Resource.Id.ecg_bpm).Text == "60", 15000));
            App.Tap(Resource.Id.stop_record_button);

            SeeReview(60, 12);
            // Skipping the first two bytes written, the next 13 must be 2, 1, the eight access-key
            // bytes, and then 5, 5, 0.
            Assert.Equal(new byte[] { 2, 1, 0xA0, 0x3A, 0x17, 0x89, 0x48, 0xF4, 0x1A, 0x12, 5, 5, 0 }, dongle.Written.Skip(2).Take(13));

            // A configuration change the review screen does not handle recreates it with its recording.
            Host.Recreate();
            SeeReview(60, 12);
        }

        /// <summary>
        /// A long press on Start record asks for the length; 10 s is picked, and the recording ends
        /// while two more ticks wait for the busy UI thread.
        /// </summary>
        [Fact]
        public void ALiveRecordingOfAChosenLengthOpensOneReview()
        {
            StartWithUsbEcg(Enable.Yes);
            var dongle = UsbHost.Attach(EcgDongleBase.mVENDOR_ID, EcgDongleBase.mP12LEAD_PRODUCT_ID);

            App.Tap(Resource.Id.ecg_home_start);
            var start = App.View<Button>(Resource.Id.start_record_button);
            Assert.True(Host.WaitFor(() => start.Visibility == Android.Views.ViewStates.Visible, 10000));
            // A long press, not a tap, brings up the duration question, and RunUntilIdle lets the
            // dialog show before it is read.
            start.PerformLongClick();
            Host.RunUntilIdle();
            Assert.Equal(App.Text(Resource.String.question_ecg_duration), Host.Last<Dialog>().Message);
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);
            foreach (byte set in new byte[] { 0, 1, 2 })
                dongle.Queue(TwelveLeadCalibration(200, 1, 0, set));
            for (int i = 0; i < 12000; i += 3)
                dongle.Queue(TwelveLeadEcg((byte)(i / 3 + 1), k => Beat(i + k, 60)));
            // The wait ends close to the end of the 10 s chosen, when 9 seconds is shown. Up to 20
            // s is allowed while the packets are consumed.
            Assert.True(Host.WaitFor(() => App.View<TextView>(Resource.Id.ecg_duration).Text == $"9 {App.Text(Resource.String.seconds)}", 20000));
            // Holding the test thread for 2.5 s lets the recording reach its chosen length while
            // further timer ticks are still due.
            System.Threading.Thread.Sleep(2500);

            Assert.True(Host.WaitFor(() => Host.Current is EcgActivity, 20000));
            // Another 3 s of running gives any late tick time to open a second review, yet exactly
            // one EcgActivity may be on the back stack.
            Host.RunFor(3000);
            Assert.Single(Host.BackStack.OfType<EcgActivity>());
        }

        [Fact]
        public void TheReviewCountsAPageForTheTailOfTheTrace()
        {
            App.Start();
            // 17.4 s at 4.32 s per page (1080 px at 25 mm/s) needs a fifth page for its last 0.12 s.
            var lead = Enumerable.Range(0, 8700).Select(i => Beat(i, 60, 500) / 1000.0).ToArray();
            // Two identical leads at 500 samples per second, with 8700 samples giving 17.4 s.
            EcgRealTimeHelper.Instance.EcgData = new EcgData { NumberOfSignals = 2, SamplesPerSecond = 500, NumberOfSamples = 8700, Waves = new[] { lead, lead } };
            Host.Current.StartActivity(new Intent(Host.Current, typeof(EcgActivity)).PutExtra(EcgActivity.INTENT_ECG_DATA_FROM_REAL_TIME_KEY, true));

            Assert.True(Host.WaitFor(() => Host.Current is EcgActivity && App.View<TextView>(Resource.Id.page_indiricator_textview).Text == "Page 1 of 5"));
        }

        [Fact]
        public void RecordingWithoutTheDongleSaysTheDeviceIsNotFound()
        {
            // No dongle is attached, so the start finds no USB device: a toast says so and the USB
            // live screen stays current.
            StartWithUsbEcg(Enable.No);

            App.Tap(Resource.Id.ecg_home_start);

            Assert.True(Host.WaitFor(() => Host.Last<Toast>()?.Text == App.Text(Resource.String.device_not_found)));
            Assert.IsType<EcgRealTimeUsbActivity>(Host.Current);
        }

        [Theory]
        [InlineData(10, 0, true, new[] { Resource.String.warning_low_battery })]
        [InlineData(16, 1, false, new[] { Resource.String.warning_battery_in_charge, Resource.String.warning_airplane_mode })]
        public void WarningsBeforeARecordingNameEachRiskAndNoGoesBack(int battery, int plugged, bool airplane, int[] warnings)
        {
            // Warnings are turned on, and the sticky battery broadcast (level out of 100 and
            // plugged state) and airplane mode are set before launch. Level 10 unplugged with
            // airplane on expects only warning_low_battery. Level 16 plugged with airplane off
            // expects warning_battery_in_charge and warning_airplane_mode.
            StartWithUsbEcg(Enable.No, () =>
            {
                UserPreferences.Instance.EcgWarningEnable = Enable.Yes;
                Host.SetSticky(new Intent(Intent.ActionBatteryChanged).PutExtra(BatteryManager.ExtraLevel, battery)
                    .PutExtra(BatteryManager.ExtraScale, 100).PutExtra(BatteryManager.ExtraPlugged, plugged));
                NetworkHost.AirplaneMode = airplane;
            });

            App.Tap(Resource.Id.ecg_home_start);

            var dialog = Host.Last<Dialog>();
            // The dialog text lists each warning and then the question, one per line, in this
            // order.
            Assert.Equal(string.Join("\n", warnings.Append(Resource.String.ecg_warning_question).Select(App.Text)), dialog.Message);
            // No closes the dialog and returns to ECGLiveCapture.StartActivity.
            dialog.PressButton(DialogButtonType.Negative);
            Assert.True(Host.WaitFor(() => Host.Current is ECGLiveCapture.StartActivity));
        }
    }

    public class EcgRulesTests
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so the app is started afresh before each
        /// one.
        /// </summary>
        public EcgRulesTests()
        {
            App.Start();
        }

        [Fact]
        public void SixLeadPacketsGiveCalibratedLeadsUntilTheLastPacketFlag()
        {
            // The calibration uses coefficients 2 and 1, rangeMax 1000, averaging 2 and 500
            // samples per second. The three packets carry control bytes 1, 0 and 1, and the last
            // holds 9999s that must never appear in the result.
            var bytes = SixLeadCalibration(2, 1, 1000, 2, 500)
                .Concat(SixLeadEcg(1, k => 1000, k => 500))
                .Concat(SixLeadEcg(0, k => 1000, k => 500))
                .Concat(SixLeadEcg(1, k => 9999, k => 9999)).ToList();

            var data = new EcgDongle6LeadsHelper { MaxPacketSize = 64 }.ParseData(bytes);

            // The parser gives six leads from the two sent, at the calibration's rate, with 30
            // samples: 15 from each of the first two packets and none from the third.
            Assert.Equal((6, 500, 30), (data.NumberOfSignals, data.SamplesPerSecond, data.NumberOfSamples));
            // The last samples fit II = 1 and III = 0.25 with I = II − III = 0.75, aVR = −(I + II)
            // / 2 = −0.875, aVL = (I − III) / 2 = 0.25 and aVF = (II + III) / 2 = 0.625.
            Assert.Equal(new[] { 0.75, 1, 0.25, -0.875, 0.25, 0.625 }, data.Waves.Select(w => w.Last()));
        }

        [Theory]
        [InlineData(1, 2, new short[] { 100, 200, 300, 300, 400, 500 })]
        [InlineData(1, 3, new short[] { 100, 200, 300, 200, 300, 400, 300, 400, 500 })]
        [InlineData(255, 0, new short[] { 100, 200, 300, 300, 400, 500 })]
        [InlineData(255, 1, new short[] { 100, 200, 300, 200, 300, 400, 300, 400, 500 })]
        public void TwelveLeadPacketsFillOneAveragedFrameForEachMissingBufferNumber(byte first, byte second, short[] leadII)
        {
            // Two packets of three frames, with lead II at 100, 200, 300 in the first and 300,
            // 400, 500 in the second. Consecutive numbers (1 then 2, or 255 then 0 across the
            // wrap) give six samples. One missing number (1 then 3, or 255 then 1) puts three
            // samples averaged from both packets between them, (100 + 300) / 2 = 200, then 300 and
            // 400, nine samples in all.
            var bytes = TwelveLeadCalibration(100, 2, 0.1)
                .Concat(TwelveLeadEcg(first, k => (short)(100 + 100 * k)))
                .Concat(TwelveLeadEcg(second, k => (short)(300 + 100 * k))).ToList();

            // The same helper parses the buffer twice: first as a whole held buffer, then as a list.
            var helper = new EcgDongle12LeadsHelper { MaxPacketSize = 64, EcgData = bytes.ToArray() };
            helper.ParseData();
            helper.NormalizeData();
            var data = helper.ParseData(bytes);

            Assert.Equal((12, 1000, leadII.Length), (data.NumberOfSignals, data.SamplesPerSecond, data.NumberOfSamples));
            // Each raw value r must come out as 2 × (r / 500 + 0.1), with kII 2 and bII 0.1.
            // Rounding to nine places absorbs floating-point error.
            Assert.Equal(leadII.Select(r => Math.Round(2 * (r / 500.0 + 0.1), 9)), data.Waves[1].Select(v => Math.Round(v, 9)));
            // Leads, filled by the first parse and NormalizeData, must hold the same lead II as
            // the parse of the list.
            Assert.Equal(data.Waves[1], helper.Leads[1]);
        }

        [Fact]
        public void TheNotchFilterRejectsItsCentreFrequency()
        {
            // Two seconds of a 50 Hz sine sampled at 1000 per second, which is 20 samples per
            // cycle.
            var sine = Enumerable.Range(0, 2000).Select(i => Math.Sin(2 * Math.PI * 50 * i / 1000.0)).ToArray();
            double Peak(int type)
            {
                var filter = new BiquadHelper();
                filter.SetSampleRate(1000);
                filter.SetFilterType(type);
                filter.SetF0(50);
                // The first 1000 outputs are skipped so the filter's start-up transient does not
                // count; only the peak of the second second is measured.
                return filter.Process(sine).Skip(1000).Max(Math.Abs);
            }

            // The notch at 50 Hz must leave under 1 % of the amplitude. A low-pass with the same
            // F0 must keep over half, which shows the loss comes from the notch type.
            Assert.True(Peak(BiquadHelper.FILTER_NOTCH) < 0.01);
            Assert.True(Peak(BiquadHelper.FILTER_LOWPASS) > 0.5);
        }

        [Fact]
        public void LivePointsAfterTheBufferWrapsTakeTheXOfTheirSlot()
        {
            var helper = new EcgRealTimeDrawingHelper(new EcgRealTimeBluetoothActivity());
            // InitAll(1000) sizes the point buffers, and slots is how many points one sweep of
            // lead 0 holds.
            helper.InitAll(1000);
            var slots = helper.mPoints[0].Length;
            List<double>[] Samples(int count) => new[] { Enumerable.Repeat(0.5, count).ToList() };

            // The first batch fills all but the last 10 slots. Twenty more samples then write
            // those 10 and wrap 10 into the start, and the wrapped points must take the X already
            // held by their slots.
            helper.CalculateAndAddPoints(Samples(slots - 10));
            var firstSweep = helper.mPoints[0].Take(10).Select(p => p.X).ToArray();
            helper.CalculateAndAddPoints(Samples(20));

            Assert.Equal(firstSweep, helper.mPoints[0].Take(10).Select(p => p.X));
        }

        [Theory]
        [InlineData(75, 1000)]
        [InlineData(120, 500)]
        public void QrsDetectionGivesTheRateOfASyntheticLeadII(int bpm, int sps)
        {
            // Ten seconds of the synthetic lead; at 120 bpm and 500 per second a beat lasts 250
            // samples, giving 20 beats.
            var lead = Enumerable.Range(0, 10 * sps).Select(i => Beat(i, bpm, sps) / 1000.0).ToArray();

            // Both leads are the same array, and the report's Bpm must equal the rate exactly.
            var report = new EcgQrsDetectionHelper().Calculate(new[] { lead, lead }, sps);

            Assert.Equal(bpm, report.Bpm);
        }
    }
}
