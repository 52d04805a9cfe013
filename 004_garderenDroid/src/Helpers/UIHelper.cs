/*
 * Static UI utilities for dialogs, toasts and snackbars, fragment navigation, display metrics,
 * keyboard handling, date and time pickers, and the return to login. ShowMessage, both
 * ShowQuestion overloads, ShowError and ShowToast do nothing when the context is null. ShowMessage
 * and ShowError also swallow any exception raised while building or showing the dialog. Fragment
 * navigation asks GetVisibleFragment for the visible fragment and skips showing one of the same
 * type. ClearBackStack raises the shared DisableFragmentAnimations flag only while it pops.
 * WaitQuestionResultTask wraps the string-based ShowQuestion in a Task so callers can await the
 * button that was chosen.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Environment = Android.OS.Environment;
using AlertDialog = Android.Support.V7.App.AlertDialog;
using FragmentTransaction = Android.Support.V4.App.FragmentTransaction;
using FragmentManager = Android.Support.V4.App.FragmentManager;
using Android.Text;
using System.Globalization;
using System.Collections.Generic;
using Android.Animation;
using Android.Content;
using Android.Views.InputMethods;
using Android.Content.Res;
using garderen.Helpers;
using garderen.Domain;
using Android.Util;
using garderen.Droid.Activities;
using Android.Text.Method;
using Android.Support.Design.Widget;
using garderen.Droid.Fragments;
using Android.Support.V4.Content;
using Android.Views.Animations;

namespace garderen.Droid.Helpers
{
    public static class UIHelper
    {
        /// <summary>
        /// Starts false, is set true only for the duration of a ClearBackStack pop, and is set back
        /// to false right after.
        /// </summary>
        public static bool DisableFragmentAnimations { get; set; }

        public static void ShowMessage(Context context, string message, string title = null, Action action = null)
        {
            Logger.Info("Enter - Message: {0}", message);

            if (context != null)
            {
                try
                {
                    AlertDialog.Builder dialog = new AlertDialog.Builder(context);
                    dialog.SetTitle(title);
                    dialog.SetMessage(message);

                    // The single button is registered as the negative button. The action runs only
                    // when that button is tapped, not when the dialog is dismissed some other way.
                    dialog.SetNegativeButton("OK", (a, b) =>
                    {
                        if (action != null)
                        {
                            action();
                        }
                    });

                    dialog.Show();
                }
                catch
                {
                    //Ignoramos las excepciones, porque eso significa que la aplicacion no existe mas. 
                }
            }
        }

        public static void ShowQuestion(Context context, int titleRes = -1, int messageRes = -1, int positiveButtonRes = -1,
            int negativeButtonRes = -1, int neutralButtonRes = -1, EventHandler<DialogClickEventArgs> positiveHandler = null,
            EventHandler<DialogClickEventArgs> negativeHandler = null, EventHandler<DialogClickEventArgs> neutralHandler = null, bool cancelable = true)
        {
            if (context != null)
            {
                // -1 marks an unset resource. Positive and negative texts fall back to the yes and
                // no strings, so both buttons are always shown.
                string positiveText = (positiveButtonRes != -1) ? context.GetString(positiveButtonRes) : context.GetString(Resource.String.yes);
                string negativeText = (negativeButtonRes != -1) ? context.GetString(negativeButtonRes) : context.GetString(Resource.String.no);

                AlertDialog.Builder dialog = new AlertDialog.Builder(context);

                if (titleRes != -1)
                {
                    dialog.SetTitle(context.GetString(titleRes));
                }

                if (messageRes != -1)
                {
                    dialog.SetMessage(context.GetString(messageRes));
                }

                // A null handler still shows its button, which then just closes the dialog.
                dialog.SetNegativeButton(negativeText, negativeHandler);
                dialog.SetPositiveButton(positiveText, positiveHandler);

                // A neutral button appears only when both its text resource and its handler are
                // given.
                if (neutralButtonRes != -1 && neutralHandler != null)
                {
                    dialog.SetNeutralButton(context.GetString(neutralButtonRes), neutralHandler);
                }

                dialog.SetCancelable(cancelable);

                dialog.Show();
            }
        }

        public static AlertDialog ShowQuestion(Context context, string message, string title, EventHandler<DialogClickEventArgs> positiveHandler = null,
            EventHandler<DialogClickEventArgs> negativeHandler = null, string positiveButtonText = null, string negativeButtonText = null,
            EventHandler<DialogClickEventArgs> neutralHandler = null, string neutralButtonText = null, bool cancelable = true)
        {
            Logger.Info("Enter - Message: {0}", message);

            if (context != null)
            {
                // Null texts fall back to the yes and no strings. As in the resource overload,
                // both buttons are always shown, and a neutral one only when both text and handler
                // are given.
                if (negativeButtonText == null)
                {
                    negativeButtonText = context.GetString(Resource.String.no);
                }

                if (positiveButtonText == null)
                {
                    positiveButtonText = context.GetString(Resource.String.yes);
                }

                AlertDialog.Builder dialog = new AlertDialog.Builder(context);
                dialog.SetTitle(title);
                dialog.SetMessage(message);
                dialog.SetNegativeButton(negativeButtonText, negativeHandler);
                dialog.SetPositiveButton(positiveButtonText, positiveHandler);

                if (neutralButtonText != null && neutralHandler != null)
                {
                    dialog.SetNeutralButton(neutralButtonText, neutralHandler);
                }

                dialog.SetCancelable(cancelable);

                // Returns the shown dialog so the caller can dismiss it. A null context returns
                // null and shows nothing.
                return dialog.Show();
            }

            return null;
        }

        public static void ShowError(Context context, Exception exception, string title = null)
        {
            Logger.Info("Enter - Exception: {0}", exception);

            // A null exception shows nothing.
            if (context != null && exception != null)
            {
                try
                {
                    AlertDialog.Builder dialog = new AlertDialog.Builder(context);
                    dialog.SetTitle(title);
                    // The first dialog shows only a generic message. The details button opens a
                    // second dialog with the exception message and stack trace, built from the
                    // context and exception captured in the closure.
                    dialog.SetMessage(context.GetString(Resource.String.generic_error));
                    dialog.SetPositiveButton(context.GetString(Resource.String.go_on), (a, b) => { });
                    dialog.SetNegativeButton(context.GetString(Resource.String.details), (a, b) =>
                    {
                        AlertDialog.Builder dialogDetails = new AlertDialog.Builder(context);
                        dialogDetails.SetTitle(title);
                        dialogDetails.SetMessage($"{exception.Message}\n\n{exception.StackTrace}");
                        dialogDetails.SetNegativeButton(context.GetString(Resource.String.ok), (c, d) => { });
                        dialogDetails.Show();
                    });
                    dialog.Show();
                }
                catch
                {
                    //Ignoramos las excepciones, porque eso significa que la aplicacion no existe. 
                }
            }
        }

        public static void ShowToast(Context context, string message, ToastLength duration = ToastLength.Short)
        {
            Logger.Info("Enter - Message: {0}", message);

            if (context != null)
            {
                Toast.MakeText(context, message, duration).Show();
            }
        }

        public static View GetRootView(Activity activity)
        {
            // Android.Resource.Id.Content is the frame that holds the activity's content, so its
            // first child is the root of the layout passed to SetContentView. If no content is
            // set, GetChildAt returns null.
            ViewGroup viewGroup = activity.FindViewById<ViewGroup>(Android.Resource.Id.Content);

            return viewGroup.GetChildAt(0);
        }

        public static void ShowSnackbar(Activity activity, string message, int length = Snackbar.LengthLong, string buttonActionText = null, Action<View> buttonAction = null)
        {
            Logger.Info("Enter - Message: {0}", message);

            if (activity != null)
            {
                Snackbar snackbar = Snackbar.Make(GetRootView(activity), message, length);

                // The action is attached only when both a non-empty label and a callback are
                // given.
                if (!string.IsNullOrEmpty(buttonActionText) && buttonAction != null)
                {
                    snackbar.SetAction(buttonActionText, buttonAction);
                }

                snackbar.Show();
            }
        }

        public static void ShowServicesUnavailable(Android.Support.V4.App.Fragment fragment)
        {
            ShowServicesUnavailable(fragment.Activity);
        }

        public static void ShowServicesUnavailable(Activity activity)
        {
            Logger.Info("Enter");

            if (activity != null)
            {
                int messageRes;
                // Only the three unavailability states produce a message. Any other state maps to
                // 0 and no snackbar is shown.
                switch (NetworkHelper.GetLatestState())
                {
                    case NetworkStates.InternetUnavailable: { messageRes = Resource.String.internet_unavailable; } break;
                    case NetworkStates.ServerUnavailable: { messageRes = Resource.String.server_unavailable; } break;
                    case NetworkStates.SlowConnection: { messageRes = Resource.String.slow_connection; } break;
                    default: { messageRes = 0; } break;
                }

                if (messageRes > 0)
                {
                    Snackbar snackbar = Snackbar.Make(GetRootView(activity), messageRes, Snackbar.LengthLong);

                    // The close label is upper-cased with the invariant culture. Tapping it
                    // dismisses the snackbar captured in the lambda.
                    snackbar.SetAction(activity.GetString(Resource.String.close).ToUpperInvariant(), obj => snackbar.Dismiss());
                    snackbar.Show();
                }
            }
        }

        public static void ClearBackStack(AppCompatActivity activity)
        {
            DisableFragmentAnimations = true;
            // Pops the entry with id 0 and, because of the inclusive flag, every entry above it.
            // Immediate makes the pop finish before the flag is lowered.
            activity.SupportFragmentManager.PopBackStackImmediate(0, FragmentManager.PopBackStackInclusive);
            DisableFragmentAnimations = false;
        }

        public static void ClearBackStack(Android.Support.V4.App.Fragment fragment)
        {
            DisableFragmentAnimations = true;
            fragment.ChildFragmentManager.PopBackStackImmediate(0, FragmentManager.PopBackStackInclusive);
            DisableFragmentAnimations = false;
        }

        public static void ShowFragment(AppCompatActivity activity, int containerId, Android.Support.V4.App.Fragment fragment, bool addToStack = true,
            bool clearBackStack = false, bool duplicates = false)
        {
            Logger.Info("Enter - Fragment: {0}", fragment);

            if (!duplicates)
            {
                var visibleFragment = GetVisibleFragment(activity);

                // Duplicate check: a fragment of the same class as the visible one is not shown
                // again. MeasurementCategoryFragment is the exception when the categories differ.
                // For example, a visible fragment with code A and a new one with code B goes
                // ahead, while two with code A return early.
                bool isSameClassType = visibleFragment != null && visibleFragment.GetType().Equals(fragment.GetType());
                bool isMeasurementCategory = isSameClassType && fragment is MeasurementCategoryFragment;

                if (isSameClassType)
                {
                    if (isMeasurementCategory && !AreSameMeasurementFragmentCategory(visibleFragment, fragment))
                    {
                        //DO NOTHING
                    }
                    else
                    {
                        return;
                    }
                }
            }
            // The transaction is begun before the optional clear. ClearBackStack pops
            // synchronously, so the pop has finished before this transaction is committed.
            FragmentTransaction transaction = activity.SupportFragmentManager.BeginTransaction();

            if (clearBackStack)
            {
                ClearBackStack(activity);
            }

            // The first animation pair runs for this replace, and the second pair runs when the
            // resulting back-stack entry is popped.
            transaction.SetCustomAnimations(Resource.Animation.in_from_right, Resource.Animation.out_to_left,
                Resource.Animation.in_from_left, Resource.Animation.out_to_right)
                .Replace(containerId, fragment);

            if (addToStack)
            {
                // The entry is unnamed, so Back returns to the previous fragment in the container.
                transaction.AddToBackStack(null);
            }

            // CommitAllowingStateLoss lets the commit go through even after the activity has saved
            // its state. In that case this change may not be restored with the activity.
            transaction.CommitAllowingStateLoss();
        }

        private static bool AreSameMeasurementFragmentCategory(Android.Support.V4.App.Fragment f1, Android.Support.V4.App.Fragment f2)
        {
            bool areMeasurements = f1 is MeasurementCategoryFragment && f2 is MeasurementCategoryFragment;
            // Both must be MeasurementCategoryFragment, and their categories match when the
            // MeasurementCategory Code values are Equal.
            return areMeasurements && ((MeasurementCategoryFragment)f1).MeasurementCategory.Code.Equals(((MeasurementCategoryFragment)f2).MeasurementCategory.Code);
        }

        /// <summary>
        /// With addToStack set to false, the child back stack is cleared first and the new fragment
        /// is not added to the stack, so a back press does not remove it.
        /// </summary>
        public static void ShowChildFragment(Android.Support.V4.App.Fragment parent, int containerId, Android.Support.V4.App.Fragment fragment, bool addToStack, bool duplicates = false)
        {
            Logger.Info("Enter - Fragment: {0}", fragment);

            if (!duplicates)
            {
                var visibleFragment = GetVisibleFragment(parent);

                // Unlike ShowFragment, any fragment of the same type blocks the new one, with no
                // category exception.
                if (visibleFragment != null && visibleFragment.GetType().Equals(fragment.GetType()))
                {
                    return;
                }
            }

            FragmentTransaction transaction = parent.ChildFragmentManager.BeginTransaction();

            if (addToStack)
            {
                transaction.Replace(containerId, fragment)
                .AddToBackStack(null);
            }
            else
            {
                ClearBackStack(parent);

                transaction.Replace(containerId, fragment);
            }

            // Plain Commit throws if called after the parent's state has been saved, unlike the
            // CommitAllowingStateLoss used in ShowFragment.
            transaction.Commit();
        }

        public static float ConvertDpToPixel(Context context, int dp)
        {
            // Multiplies dp by the display density. For example, at density 2.0, 16 dp gives 32.0
            // px.
            float px = TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, context.Resources.DisplayMetrics);

            return px;
        }

        public static Point GetDisplaySize(Context context)
        {
            // Both values are in pixels, as reported by the resources' DisplayMetrics.
            return new Point(context.Resources.DisplayMetrics.WidthPixels, context.Resources.DisplayMetrics.HeightPixels);
        }

        public static float GetDisplayDensity(Context context)
        {
            // The dp-to-px factor, for example 2.0 on a 320 dpi screen.
            return context.Resources.DisplayMetrics.Density;
        }

        public static Color GetColor(Context context, int res)
        {
            // ContextCompat returns the resource as a packed ARGB int on every API level, and that
            // int is wrapped here in a Color.
            return new Color(ContextCompat.GetColor(context, res));
        }

        public static Android.Support.V4.App.Fragment GetVisibleFragment(AppCompatActivity activity)
        {
            return GetVisibleFragment(activity.SupportFragmentManager);
        }

        public static Android.Support.V4.App.Fragment GetVisibleFragment(Android.Support.V4.App.Fragment parentFragment)
        {
            return GetVisibleFragment(parentFragment.ChildFragmentManager);
        }

        private static Android.Support.V4.App.Fragment GetVisibleFragment(Android.Support.V4.App.FragmentManager fragmentManager)
        {
            // Returns the first non-null visible fragment in list order. Null entries are skipped,
            // and a null list, an empty list or no visible fragment yields null.
            IList<Android.Support.V4.App.Fragment> fragments = fragmentManager.Fragments;

            if (fragments != null)
            {
                foreach (var fragment in fragments)
                {
                    if (fragment != null && fragment.IsVisible)
                    {
                        return fragment;
                    }
                }
            }

            return null;
        }

        public static void AnimateProgress(ProgressBar progressBar, int value, int duration)
        {
            // Animates the ProgressBar's progress property from its current value to value over
            // duration milliseconds, slowing toward the end.
            var animation = ObjectAnimator.OfInt(progressBar, "progress", value);
            animation.SetDuration(duration);
            animation.SetInterpolator(new DecelerateInterpolator());
            animation.Start();
        }

        public static int FindCheckedIndex(RadioGroup group)
        {
            for (int i = 0; i < group.ChildCount; i++)
            {
                // Every child must be a RadioButton, since any other child throws
                // InvalidCastException. The result is the child index rather than the view id, and
                // -1 when nothing is checked.
                RadioButton button = (RadioButton)group.GetChildAt(i);

                if (button.Checked)
                {
                    return i;
                }
            }

            return -1;
        }

        public static ISpanned FromHtml(string html)
        {
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.N)
            {
                // From N onward the two-argument overload is required, and legacy mode keeps the
                // same block spacing as the single-argument call used on older versions.
                return Html.FromHtml(html, FromHtmlOptions.ModeLegacy);
            }
            else
            {
                return Html.FromHtml(html);
            }
        }

        public static Java.IO.File GetDirectoryForPictures(Context context)
        {
            Logger.Info("Enter");

            // The folder sits in public Pictures and is named after the app_name string with
            // spaces removed, so "My App" becomes "MyApp". Mkdirs also creates any missing parent
            // folders.
            Java.IO.File directory = new Java.IO.File(Environment.GetExternalStoragePublicDirectory(Environment.DirectoryPictures),
                                                      context.GetString(Resource.String.app_name).Replace(" ", ""));

            if (!directory.Exists())
            {
                directory.Mkdirs();
            }

            return directory;
        }

        public static string GetDecimalSeparator()
        {
            // Uses the default locale's symbols, so the result is "," under a locale such as es-ES
            // and "." under en-US.
            Java.Text.DecimalFormatSymbols formatSymbols = new Java.Text.DecimalFormatSymbols();

            return $"{formatSymbols.DecimalSeparator}";
        }

        public static void ShowLoginActivity(Activity activity, bool clearWorkingGroup = true)
        {
            Logger.Info("Enter - Clear working group: {0}", clearWorkingGroup);

            // Logout runs before navigation, with clearWorkingGroup passed straight through.
            UserHelper.Logout(clearWorkingGroup);

            Intent loginActvityIntent = new Intent(activity, typeof(LoginActivity));
            // ClearTop removes the activities above an existing LoginActivity in the task.
            // FinishAffinity then finishes the caller and the activities beneath it that share its
            // affinity.
            loginActvityIntent.AddFlags(ActivityFlags.ClearTop);
            activity.StartActivity(loginActvityIntent);
            activity.FinishAffinity();
        }

        public static void SetTextAppearance(Context ctx, TextView textView, int resId)
        {
            // The context-free overload exists only from M onward, so older versions need the
            // context overload.
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
            {
                textView.SetTextAppearance(resId);
            }
            else
            {
                textView.SetTextAppearance(ctx, resId);
            }
        }

        public static void DismissKeyboard(EditText editText)
        {
            if (editText != null)
            {
                InputMethodManager inputMethodManager = (InputMethodManager)editText.Context.GetSystemService(Context.InputMethodService);
                // Hides the keyboard using the field's own window token, whether or not the field
                // has focus.
                inputMethodManager.HideSoftInputFromWindow(editText.WindowToken, HideSoftInputFlags.None);
            }
        }

        public static void DismissKeyboard(Activity activity)
        {
            // Nothing happens when no view has focus. NotAlways leaves open a keyboard that the
            // user opened explicitly.
            if (activity.CurrentFocus != null)
            {
                InputMethodManager inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
                inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, HideSoftInputFlags.NotAlways);
            }
        }

        public static void ShowDatePicker(Context context, Action<DateTime> callback, DateTime startDate)
        {
            var dialog = new DatePickerDialog(context, (sender, args) =>
            {
                // DatePickerDialog months run 0 to 11, while DateTime months run 1 to 12. A start
                // date in March passes 2 to the picker, and a picked month index of 2 comes back
                // as March. The returned date has no time part.
                callback(new DateTime(args.Year, args.Month + 1, args.DayOfMonth));
            }, startDate.Year, startDate.Month - 1, startDate.Day);

            dialog.Show();
        }

        public static void ShowTimePickerOnClick(View view, EventHandler<TimePickerDialog.TimeSetEventArgs> callback, TimeSpan ts)
        {
            // Each call attaches another Click handler. ts is captured when the handler is
            // attached, so the dialog always opens at that time, in 24-hour mode.
            view.Click += (sender, e) =>
            {
                TimePickerDialog dialog = new TimePickerDialog(view.Context, callback, ts.Hours, ts.Minutes, true);
                dialog.Show();
            };
        }

        /// <summary>
        /// The picker starts from the field's current value when it parses as a time, and from the
        /// current time otherwise.
        /// </summary>
        public static void ShowTimePickerOnClick(EditText editText)
        {
            editText.Click += (sender, e) =>
            {
                TimeSpan ts = DateTime.Now.TimeOfDay;

                // The text is parsed with the invariant culture, so "09:05" reads as 9 hours 5
                // minutes. Empty or unparsable text falls back to the current time of day.
                if (!string.IsNullOrEmpty(editText.Text) && TimeSpan.TryParse(editText.Text, CultureInfo.InvariantCulture, out var parsed))
                {
                    ts = parsed;
                }

                TimePickerDialog dialog = new TimePickerDialog(editText.Context,
                    delegate (object s, TimePickerDialog.TimeSetEventArgs ev)
                    {
                        // Writes a two-digit hour and minute, so 9 and 5 become "09:05", which the
                        // next click parses back.
                        editText.Text = string.Format("{0:00}:{1:00}", ev.HourOfDay, ev.Minute);
                    }, ts.Hours, ts.Minutes, true);

                dialog.Show();
            };
        }

        public static void ShowMessageWithTimeInput(Context context, string message, Action<TimeSpan> callback, TimeSpan? defaultTime = null)
        {
            // InputTypes.Null and FocusableInTouchMode false keep the soft keyboard away, so a tap
            // reaches Click and opens the time picker instead of editing the text.
            EditText timeEditText = new EditText(context)
            {
                InputType = InputTypes.Null,
                FocusableInTouchMode = false,
                Gravity = GravityFlags.Center,
            };

            if (!defaultTime.HasValue)
            {
                defaultTime = DateTime.Now.TimeOfDay;
            }

            timeEditText.Text = string.Format("{0:00}:{1:00}", defaultTime.Value.Hours, defaultTime.Value.Minutes);

            // Both lambdas capture defaultTime: the picker callback updates it and the OK handler
            // reads it, so OK delivers the last time picked. The picker opens at the initial time
            // on every tap, because that value is passed when the handler is attached.
            ShowTimePickerOnClick(timeEditText, (object sender, TimePickerDialog.TimeSetEventArgs e) =>
            {
                defaultTime = new TimeSpan(e.HourOfDay, e.Minute, 0);
                timeEditText.Text = string.Format("{0:00}:{1:00}", defaultTime.Value.Hours, defaultTime.Value.Minutes);
            }, defaultTime.Value);


            AlertDialog.Builder alertDialog = new AlertDialog.Builder(context);
            alertDialog.SetMessage(message);
            alertDialog.SetView(timeEditText);
            // Only OK closes it, so a caller waiting for the time always gets one.
            alertDialog.SetCancelable(false);
            alertDialog.SetPositiveButton(Resource.String.ok, (object sender, DialogClickEventArgs e) =>
            {
                callback(defaultTime.Value);
            });
            alertDialog.Show();
        }

        public static Task<QuestionResult> WaitQuestionResultTask(Context context, string title, string message,
            string positiveButtonText = null, string negativeButtonText = null, string neutralButtonText = null,
            bool cancelable = true)
        {
            // TrySetResult is used so a second completion is ignored instead of throwing.
            var tcs = new TaskCompletionSource<QuestionResult>();
            // The neutral handler is always passed, but ShowQuestion adds the neutral button only
            // when neutralButtonText is non-null. The task completes only through a button tap, so
            // cancelling the dialog or passing a null context leaves it pending.
            ShowQuestion(context: context, message: message,
                title: title,
                positiveHandler: (s, e) => { tcs.TrySetResult(QuestionResult.Positive); },
                negativeHandler: (s, e) => { tcs.TrySetResult(QuestionResult.Negative); },
                positiveButtonText: positiveButtonText, negativeButtonText: negativeButtonText,
                neutralHandler: (s, e) => { tcs.TrySetResult(QuestionResult.Neutral); },
                neutralButtonText: neutralButtonText, cancelable: cancelable);

            return tcs.Task;
        }

        public static void ShowEcgRealTimeActivity(Context context)
        {
            Intent realTimeIntent = new Intent();
            // The target activity is chosen from UserPreferences.Instance.EcgTypes. A value other
            // than Usb or Bluetooth leaves the intent without a target class.
            switch (UserPreferences.Instance.EcgTypes)
            {
                case EcgTypes.Usb:
                    realTimeIntent.SetClass(context, typeof(EcgRealTimeUsbActivity));
                    break;

                case EcgTypes.Bluetooth:
                    realTimeIntent.SetClass(context, typeof(EcgRealTimeBluetoothActivity));
                    break;
            }
            context.StartActivity(realTimeIntent);
        }
    }
}
