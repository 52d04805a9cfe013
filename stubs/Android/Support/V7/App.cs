// Stand-in of Android.Support.V7.App for the Android host stand-in: AppCompatActivity with its
// support action bar (there once a toolbar is set, as with a NoActionBar theme), and the support
// AlertDialog, which behaves as Android.App.AlertDialog (recorded with Host.Show; see Dialog).
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using Android.Views;

namespace Android.Support.V7.App
{
    /// <summary>
    /// The support action bar exists only once SetSupportActionBar wraps a toolbar, and it keeps
    /// its display options as a bit set; Hide also makes that toolbar Gone. The alert dialog
    /// builder records each setter as a step, and Create replays all the steps in call order on a
    /// new dialog; Show creates the dialog and then shows it.
    /// </summary>
    public class AppCompatActivity : FragmentActivity
    {
        public AppCompatActivity() { }

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
    }

    public class ActionBar : Java.Lang.Object
    {
        public const int DisplayHomeAsUp = 4, DisplayShowTitle = 8, DisplayShowCustom = 16;

        internal ActionBar(Android.Support.V7.Widget.Toolbar toolbar) { Toolbar = toolbar; }

        internal Android.Support.V7.Widget.Toolbar Toolbar { get; }
        public bool IsShowing { get; private set; } = true;
        public int DisplayOptions { get; private set; } = DisplayShowTitle;
        /// <summary>The drawable of the up button (0 for the default arrow).</summary>
        public int HomeAsUpIndicator { get; private set; }

        public void Hide() { IsShowing = false; Toolbar.Visibility = ViewStates.Gone; }
        public void SetHomeAsUpIndicator(int resId) => HomeAsUpIndicator = resId;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => Set(DisplayHomeAsUp, showHomeAsUp);
        public void SetDisplayShowTitleEnabled(bool showTitle) => Set(DisplayShowTitle, showTitle);
        public void SetDisplayShowCustomEnabled(bool showCustom) => Set(DisplayShowCustom, showCustom);

        void Set(int option, bool on) => DisplayOptions = on ? DisplayOptions | option : DisplayOptions & ~option;
    }

    public class AppCompatDialog : Dialog
    {
        public AppCompatDialog(Context context) : base(context) { }
    }

    public class AlertDialog : AppCompatDialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly Context context;
            readonly List<Action<Dialog>> steps = new List<Action<Dialog>>();

            public Builder(Context context) { this.context = context; }

            Builder Step(Action<Dialog> step) { steps.Add(step); return this; }

            public Builder SetTitle(string title) => Step(d => d.SetTitle(title));
            public Builder SetTitle(int titleId) => Step(d => d.SetTitle(titleId));
            public Builder SetMessage(string message) => Step(d => d.RecordMessage(message));
            public Builder SetMessage(int messageId) => Step(d => d.RecordMessage(context.GetString(messageId)));
            public Builder SetView(View view) => Step(d => d.RecordView(view));
            public Builder SetCancelable(bool cancelable) => Step(d => d.SetCancelable(cancelable));
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, text, Dialog.Handler(handler));
            public Builder SetPositiveButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Positive, context.GetString(textId), Dialog.Handler(handler));
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, text, Dialog.Handler(handler));
            public Builder SetNegativeButton(int textId, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Negative, context.GetString(textId), Dialog.Handler(handler));
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Button(DialogButtonType.Neutral, text, Dialog.Handler(handler));

            Builder Button(DialogButtonType which, string text, Action<IDialogInterface, int> handler) => Step(d => d.SetButton(which, text, handler));

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(context);
                foreach (var step in steps)
                    step(dialog);
                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }
}

// The app names this namespace in using lines only.
namespace Xamarin.Android.Support.V7.AppCompat { internal static class NamespaceMarker { } }
