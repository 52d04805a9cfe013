/*
 * Lets a web view client report the start and finish of a page load to its owner.
 */
using Android.Graphics;
using Android.Webkit;

namespace garderen.Droid.Interfaces {
    public interface IWebViewClientCallback {
        void OnWebViewClientPageStarted(WebView view, string url, Bitmap favicon);
        void OnWebViewClientPageFinished(WebView view, string url);
    }
}
