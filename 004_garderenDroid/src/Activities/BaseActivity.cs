/*
 * Base activity that gives the app's screens a shared toolbar, progress overlay, drawer handling,
 * error reporting and language setting. Subclasses call Initialize after SetContentView.
 * InitToolbar and InitProgressBar look up views by id and leave the fields null when the layout
 * lacks them, and every later use checks for null. The stored home-button style later decides in
 * OnOptionsItemSelected whether the toolbar home icon opens the drawer or acts as back. SetLoading
 * shows the progress views and blocks touches, and through mBackButtonDisabled it makes
 * OnBackPressed ignore presses until loading ends.
 */
using System;
using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V4.App;
using garderen.Domain;
using garderen.Droid.Helpers;
using garderen.Helpers;
using Android.Content.Res;
using Java.Util;
using static garderen.Droid.Helpers.UIHelper;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace garderen.Droid.Activities
{
    public class BaseActivity : AppCompatActivity
    {
        protected const string LOG_ENTER = "Enter";
        protected const string ACTIVITY_KEY = CrashlyticsHelper.KEY_ACTIVITY;

        /// <summary>
        /// Set by subclasses that have a drawer; stays null otherwise, and the drawer calls in this
        /// class guard against that.
        /// </summary>
        protected Android.Support.V4.Widget.DrawerLayout mDrawerLayout;
        protected ProgressBar mProgressBar;
        protected TextView mProgressTextView;
        /// <summary>
        /// True between SetLoading(true) and SetLoading(false); OnBackPressed returns at once while
        /// it is set.
        /// </summary>
        protected bool mBackButtonDisabled;
        protected Toolbar mToolbar;
        protected HomeButtonStyles mHomeButtonStyle;
        protected TextView mTitle;
        protected ImageView mIcon;

        /// <summary>
        /// Must run after SetContentView because both helpers find their views in the inflated
        /// layout. icon is a drawable resource id, and the default 0 hides the toolbar icon.
        /// </summary>
        protected void Initialize(string title = null, HomeButtonStyles homeButtonStyle = HomeButtonStyles.None, int icon = 0)
        {
            Logger.Info("Initialize: {0}", title);

            // Stored before InitToolbar, which reads it to choose the home indicator.
            mHomeButtonStyle = homeButtonStyle;

            InitToolbar(title, icon);
            InitProgressBar();
        }

        /// <summary>
        /// Returns mToolbar, which is null when the layout has no view with the toolbar id; in that
        /// case nothing on the action bar is set up.
        /// </summary>
        private Toolbar InitToolbar(string title, int icon)
        {
            Logger.Info("Title: {0}", title);

            mToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);

            if (mToolbar != null)
            {
                SetSupportActionBar(mToolbar);

                // The built-in title is hidden so the custom toolbar_title view can show the text.
                // If that view is missing, the text goes to the toolbar's own Title.
                SupportActionBar.SetDisplayShowCustomEnabled(true);
                SupportActionBar.SetDisplayShowTitleEnabled(false);

                mTitle = mToolbar.FindViewById<TextView>(Resource.Id.toolbar_title);

                if (mTitle != null)
                {
                    mTitle.Text = title;
                }
                else
                {
                    mToolbar.Title = title;
                }

                mIcon = mToolbar.FindViewById<ImageView>(Resource.Id.toolbar_icon);

                if (mIcon != null)
                {
                    mIcon.SetImageResource(icon);
                    // Resource ids are positive, so the default icon 0 gives Gone, while any real
                    // drawable id makes the icon Visible.
                    mIcon.Visibility = icon > 0 ? ViewStates.Visible : ViewStates.Gone;
                }

                // HomeButtonStyles.None leaves the home button at the action bar default.
                if (mHomeButtonStyle == HomeButtonStyles.Navigation)
                {
                    SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_menu_white_24dp);
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
                else if (mHomeButtonStyle == HomeButtonStyles.Back)
                {
                    SupportActionBar.SetHomeAsUpIndicator(Resource.Drawable.ic_arrow_back_white_24dp);
                    SupportActionBar.SetDisplayHomeAsUpEnabled(true);
                }
            }

            return mToolbar;
        }

        private void InitProgressBar()
        {
            Logger.Info("Enter");

            // Either view may be absent and stay null; SetLoading checks both.
            mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            mProgressTextView = FindViewById<TextView>(Resource.Id.progressTextView);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Runs right after base.OnCreate, so a subclass that calls base.OnCreate before
            // inflating its layout, as PatientSelectionActivity does, has the language applied
            // first.
            UpdateLocale();
        }

        protected void UpdateLocale()
        {
            Configuration config = Resources.Configuration;
            // Any language other than English or Italian leaves the locale as it is, though the
            // configuration is still written back below.
            switch (UserPreferences.Instance.Language)
            {
                case Languages.English:
                    config.Locale = new Locale("en");
                    break;
                case Languages.Italian:
                    config.Locale = new Locale("it");
                    break;
            }
            Resources.UpdateConfiguration(Resources.Configuration, Resources.DisplayMetrics);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            Logger.Info("ItemId: {0}", item.ItemId);

            switch (item.ItemId)
            {
                // Navigation opens the drawer and consumes the item even when mDrawerLayout is
                // null. Back goes through OnBackPressed so the loading and drawer rules apply.
                // None falls through to the base handler.
                case Android.Resource.Id.Home:

                    if (mHomeButtonStyle == HomeButtonStyles.Navigation)
                    {
                        mDrawerLayout?.OpenDrawer(Android.Support.V4.View.GravityCompat.Start);
                        return true;
                    }
                    else if (mHomeButtonStyle == HomeButtonStyles.Back)
                    {
                        OnBackPressed();
                        return true;
                    }

                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override void OnBackPressed()
        {
            Logger.Info("Enter");

            // Checked first, so while loading nothing happens, not even closing the drawer.
            if (mBackButtonDisabled)
            {
                return;
            }

            if(mDrawerLayout != null && mDrawerLayout.IsDrawerOpen(Android.Support.V4.View.GravityCompat.Start))
            {
                mDrawerLayout.CloseDrawer(Android.Support.V4.View.GravityCompat.Start);
                return;
            }

            if (IsTaskRoot && SupportFragmentManager.BackStackEntryCount <= 1)
            {
                // At the task root with at most one back-stack entry, leaving would exit the app,
                // so the user is asked first and Finish runs from the dialog callback.
                UIHelper.ShowQuestion(this, GetString(Resource.String.exit_app_question), null, (object sender, Android.Content.DialogClickEventArgs args) =>
                {
                    Finish();
                });
            }
            else if (SupportFragmentManager.BackStackEntryCount == 1)
            {
                // Finishes directly instead of letting the base pop that last fragment entry.
                Finish();
            }
            else
            {
                // Covers more than one entry, where the base pops the top fragment, and the
                // non-root case with no entries.
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Can be called from background code because every view and window change is posted
        /// through RunOnUiThread. text replaces the progress label on each call, and null clears
        /// it.
        /// </summary>
        public void SetLoading(bool isLoading, string text = null)
        {
            Logger.Info("Loading: {0}", isLoading);

            RunOnUiThread(() =>
            {
                if (mProgressBar != null)
                {
                    mProgressBar.Visibility = isLoading == true ? ViewStates.Visible : ViewStates.Gone;
                }

                if (mProgressTextView != null)
                {
                    mProgressTextView.Visibility = isLoading == true ? ViewStates.Visible : ViewStates.Gone;
                    mProgressTextView.Text = text;
                }

                // Paired with the NotTouchable flag: while loading, the window takes no touches
                // and back presses are ignored, and SetLoading(false) restores both.
                mBackButtonDisabled = isLoading;

                if (isLoading)
                {
                    Window.SetFlags(WindowManagerFlags.NotTouchable, WindowManagerFlags.NotTouchable);
                }
                else
                {
                    Window.ClearFlags(WindowManagerFlags.NotTouchable);
                }
            });
        }

        public void ShowFragment(Fragment fragment, bool addToStack = true, bool clearBackStack = false, bool duplicates = false)
        {
            Logger.Info("Fragment: {0}", fragment);

            // Places the fragment in the container view; the three flags are passed to
            // UIHelper.ShowFragment unchanged.
            UIHelper.ShowFragment(this, Resource.Id.container, fragment, addToStack, clearBackStack, duplicates);
        }

        public void ShowMessage(string message, string title = null)
        {
            Logger.Info("Message: {0}", message);

            UIHelper.ShowMessage(this, message, title);
        }

        public void ManageError(Exception exception,
                                string title = null,
                                bool showAlert = true,
                                bool manageUnauthorized = true)
        {
            Logger.Info("Enter");
            Logger.Error(exception, "ManageError");

            // Java throwables are reported as they are. A .NET exception is wrapped in a new
            // Throwable whose message is the exception's message and stack trace joined by a
            // newline.
            if (exception is Java.Lang.Throwable)
            {
                Bindings.CrashlyticsKit.Crashlytics.LogException(exception as Java.Lang.Throwable);
            }
            else
            {
                Java.Lang.Throwable throwable = new Java.Lang.Throwable(string.Format("{0}\n{1}", exception.Message, exception.StackTrace));
                Bindings.CrashlyticsKit.Crashlytics.LogException(throwable);
            }

            // An unauthorized error opens login and skips the alert even when showAlert is true;
            // passing manageUnauthorized as false makes it show the alert instead.
            if (manageUnauthorized && UserHelper.IsUnauthorized(exception))
            {
                UIHelper.ShowLoginActivity(this);
            }
            else if(showAlert)
            {
                // A null or empty title falls back to the generic error string.
                if (string.IsNullOrEmpty(title))
                {
                    title = GetString(Resource.String.error);
                }

                UIHelper.ShowError(this, exception, title);
            }
        }

        public void ShowToast(string message, ToastLength duration = ToastLength.Short)
        {
            Logger.Info("Message: {0}", message);
            UIHelper.ShowToast(this, message, duration);
        }

        /// <summary>
        /// Unlike InitToolbar, a missing toolbar_title view leaves the title unchanged rather than
        /// setting the toolbar's Title; icon 0 hides the icon.
        /// </summary>
        public void SetTitle(string title, int icon = 0)
        {
            Logger.Info("Title: {0}", title);

            if (mTitle != null)
            {
                mTitle.Text = title;
            }

            if (mIcon != null)
            {
                mIcon.SetImageResource(icon);
                mIcon.Visibility = icon > 0 ? ViewStates.Visible : ViewStates.Gone;
            }
        }
    }
}
