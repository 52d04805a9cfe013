/*
 * Checks the launcher when nobody is signed in, and that Translator reads string resources by
 * name. Both tests start the app without a server URL.
 */
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using garderen.Domain;
using garderen.Droid;
using Xunit;

namespace garderen.Tests
{
    public class StartTests
    {
        [Fact]
        public void NotSignedInTheLauncherOffersLoginAndHoldsTheDefaultEcgRange()
        {
            // With no arguments App.Start opens the launcher with no server and no saved
            // credentials.
            var start = App.Start();

            Assert.IsType<ECGLiveCapture.StartActivity>(start);
            foreach (var id in new[] { Resource.Id.ecg_home_instructions, Resource.Id.ecg_home_start, Resource.Id.ecg_home_login, Resource.Id.ecg_home_preferences })
                Assert.Equal(ViewStates.Visible, App.View<Button>(id).Visibility);
            // Logout is only required to be not visible, so Gone or Invisible both pass.
            Assert.NotEqual(ViewStates.Visible, App.View<Button>(Resource.Id.ecg_home_logout).Visibility);

            // Without sign-in, exactly one range is present: the ECG one from 0 to 350, split into
            // three bands.
            var range = Assert.Single(SharedData.Ranges);
            Assert.Equal((0m, 350m), (range.Min, range.Max));
            Assert.Equal(new[] { (0m, 59m, "L3"), (60m, 90m, "N"), (91m, 350m, "U3") },
                range.RangeItems.Select(i => (i.Min, i.Max, i.RangeItemLevel.Code)));
        }

        [Fact]
        public void TranslationsComeFromTheStringsAndFallBackForAnUnknownName()
        {
            App.Start();

            Assert.Equal(Android.App.Application.Context.GetString(Resource.String.ok), Translator.Translate("ok"));
            // A name with no string resource returns the given fallback.
            Assert.Equal("fallback", Translator.Translate("no_such_string_name", "fallback"));
        }
    }
}
