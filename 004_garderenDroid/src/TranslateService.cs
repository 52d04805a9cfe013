/*
 * Looks up translation keys as Android string resources by name, using the application context.
 */
using Android.App;
using Android.Content;
using garderen.Droid.Helpers;

namespace garderen.Droid
{
    public class TranslateService : ITranslateService
    {
        public object GetContext() => Application.Context;

        public string Translate(string key) => ResourceHelper.GetStringByName(GetContext() as Context, key);
    }
}
