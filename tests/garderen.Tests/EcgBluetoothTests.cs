/*
 * Tests ECG recording from a Bluetooth dongle. A scripted device answers each command the app
 * writes with synthetic sample bytes, and the recording runs until the review screen shows its
 * rate and duration. Other tests check that only suitable device names are connected, and feed
 * hand-made byte streams straight into the parser to check how samples become twelve leads.
 * Samples builds the byte stream and StartBluetoothEcg sets the preferences, before launch, that
 * make the app choose the Bluetooth path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Devices;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using garderen.Droid.Activities;
using garderen.Droid.Interfaces;
using Xunit;

namespace garderen.Tests
{
    /// <summary>Recording from the 12-lead dongle over classic Bluetooth (DEVICES.md §2).</summary>
    public class EcgBluetoothTests
    {
        /// <summary>Sample instants from..from+count: 8 channels, 2 bytes each (channel nibble, 12-bit value); lead II beats.</summary>
        static byte[] Samples(int from, int count, int bpm) => Enumerable.Range(from, count).SelectMany(i => Enumerable.Range(0, 8)
            .Select(ch => ch == 1 ? 2048 + EcgTests.Beat(i, bpm, 500) : 2048)
            .SelectMany((v, ch) => new[] { (byte)(ch << 4 | v >> 8), (byte)v })).ToArray();

        /// <summary>
        /// Preferences are written in beforeLaunch so the app already reads Bluetooth mode and no
        /// real-time view when it starts.
        /// </summary>
        static void StartBluetoothEcg() => App.Start(beforeLaunch: () =>
        {
            UserPreferences.Instance.EcgTypes = EcgTypes.Bluetooth;
            UserPreferences.Instance.EcgShowRealTime = Enable.No;
        });

        [Theory]
        [InlineData(7500 * 16)]
        // The first read ends inside a sample; the next one goes on from there.
        [InlineData(63)]
        public void ATenSecondRecordingOverBluetoothOpensTheReviewWithItsRate(int firstBytes)
        {
            StartBluetoothEcg();
            // Bluetooth is off: the user allows the app's request to turn it on.
            BluetoothHost.Enabled = false;
            // With Bluetooth off, the app must ask to enable it, and this makes the request
            // succeed.
            BluetoothHost.AllowsEnable = true;
            var dongle = BluetoothHost.AddClassicDevice("45012 ABX M-ECG", "00:80:25:45:01:20");
            // Each instant takes 16 bytes (8 channels × 2 bytes), which is why stream.Count / 16
            // is the index of the next instant to generate.
            var stream = new List<byte>(Samples(0, 7500, 75));
            int fed = 0;
            // Streams 15 s from the start command (the first firstBytes at once, the rest at the first
            // keep-alive), then 4 more instants (one 64-byte read) at each keep-alive.
            dongle.Responder = command =>
            {
                // Each command whose first byte is 0 adds 4 instants, 64 bytes, to the stream.
                if (command[0] == 0)
                    stream.AddRange(Samples(stream.Count / 16, 4, 75));
                // Worked: with firstBytes = 63 the first read stops one byte short of four whole
                // instants, so the last sample is split across reads; with 7500 × 16 the whole
                // initial stream goes out at once.
                var answer = stream.Skip(fed).Take(command[0] == 0x61 ? firstBytes : stream.Count).ToArray();
                fed += answer.Length;
                // Returning null when nothing is left means no answer is sent for that command.
                return answer.Length == 0 ? null : answer;
            };

            App.Tap(Resource.Id.ecg_home_start);
            Assert.True(Host.WaitFor(() => Host.Last<Dialog>()?.Message == App.Text(Resource.String.question_ecg_duration)));
            Host.Last<Dialog>().PressButton(DialogButtonType.Positive);

            Assert.True(Host.WaitFor(() => Host.Current is EcgActivity && !string.IsNullOrEmpty(App.View<TextView>(Resource.Id.ecg_bpm).Text), 30000));
            Assert.Equal("75", App.View<TextView>(Resource.Id.ecg_bpm).Text);
            // The review shows 10 seconds even though more data was streamed.
            Assert.True(Host.WaitFor(() => App.View<TextView>(Resource.Id.ecg_duration).Text == $"10 {App.Text(Resource.String.seconds)}"));
            var written = dongle.Written;
            // The first byte written must be the start command the responder checks; the others
            // must include 0 and 0x1B.
            Assert.Equal(0x61, written[0]);
            Assert.Contains((byte)0, written);
            Assert.Contains((byte)0x1B, written);
        }

        [Theory]
        [InlineData("45012 ABX HOLTER", Resource.String.ecg_bluetooth_not_connected)]
        [InlineData("44999 ABX M-ECG", Resource.String.device_not_authorized)]
        [InlineData("450 ABX M-ECG", Resource.String.device_not_authorized)]
        public void OnlyAnAbxDongleFromSerial45000IsUsed(string name, int message)
        {
            // Every row uses the same address; only the name decides whether the device is used.
            StartBluetoothEcg();
            var device = BluetoothHost.AddClassicDevice(name, "00:80:25:45:01:20");

            App.Tap(Resource.Id.ecg_home_start);

            Assert.True(Host.WaitFor(() => Host.Last<Toast>()?.Text == App.Text(message)));
            Assert.True(Host.WaitFor(() => Host.Current is ECGLiveCapture.StartActivity));
            // In every row the device is never connected and the app goes back to the start
            // screen.
            Assert.False(device.IsConnected);
        }

        /// <summary>
        /// Two instants of ch0 = 100, 300; ch1 = 200, 200; ch2..7 = 300 (0x12C: bits 11..8 in the first
        /// byte), in mV (× 0.00365) less each lead's mean.
        /// </summary>
        [Theory]
        [InlineData("0064 10C8 212C 312C 412C 512C 612C 712C 012C 10C8 212C 312C 412C 512C 612C 712C", 2, "-0.365 0.365", "0.365 -0.365", "0.121667 -0.121667")]
        [InlineData("0064 10C8 212C 312C 9FFF 412C 512C 612C 712C 012C 10C8 212C 312C 412C 512C 612C 712C 0FFF 07", 2, "-0.365 0.365", "0.365 -0.365", "0.121667 -0.121667")]
        [InlineData("0064 10C8 212C 312C 412C 512C 612C 712C 10C8 212C 312C 412C 512C 612C 712C", 1, "0", "0", "0")]
        public void TheStreamDecodesToTwelveLeadsInMillivoltsAroundZero(string words, int samples, string leadI, string leadIII, string leadV1)
        {
            App.Start();
            // Spaces only group the hex words for reading; they are removed before conversion.
            var bytes = Convert.FromHexString(words.Replace(" ", ""));
            // The activity is built only to use its parser; no screen is shown for it.
            IEcgRealTimeData parser = new EcgRealTimeBluetoothActivity();

            var data = parser.ParseData(new List<byte>(bytes));

            // Eight channels yield twelve leads at 500 samples per second; the third row gives
            // only one whole instant.
            Assert.Equal((12, 500, samples), (data.NumberOfSignals, data.SamplesPerSecond, data.NumberOfSamples));
            double[] Lead(string text) => text.Split(' ').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // Rounding to 6 decimals matches the precision of the expected text values; with one
            // instant, each lead minus its own mean is 0.
            Assert.Equal(Lead(leadI), data.Waves[0].Select(v => Math.Round(v, 6)));
            Assert.Equal(Lead(leadIII), data.Waves[2].Select(v => Math.Round(v, 6)));
            Assert.Equal(Lead(leadV1), data.Waves[6].Select(v => Math.Round(v, 6)));
        }
    }
}
