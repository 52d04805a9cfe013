/*
 * Shows one instruction page made of an image, a title and a body text. NewInstance stores the
 * three strings in fields, OnSaveInstanceState copies them into the bundle, OnCreate reads them
 * back when the fragment is recreated, and OnCreateView binds them to the inflated layout. The
 * fields must be filled before OnCreateView runs, or the views get null values.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using garderen.Droid.Activities;
using garderen.Droid.Helpers;
using garderen.Helpers;

namespace garderen.Droid.Fragments
{
    public class EcgInstructionsFragment : BaseFragment
    {
        /// <summary>
        /// Bundle keys for the saved state; save and restore must use the same three keys.
        /// </summary>
        public const string EXTRA_IMAGE = "EXTRA_IMAGE";
        public const string EXTRA_TITLE = "EXTRA_TITLE";
        public const string EXTRA_TEXT = "EXTRA_TEXT";

        protected string mImage;
        protected string mTitle;
        protected string mText;

        protected ImageView mImageView;
        protected TextView mTextViewTitle;
        protected TextView mTextViewText;

        /// <summary>
        /// The values go straight into fields, not into an arguments bundle, so after the fragment
        /// is recreated they come back only through OnSaveInstanceState and OnCreate.
        /// </summary>
        public static EcgInstructionsFragment NewInstance(string image, string title, string text)
        {
            Logger.Info("Enter");

            var fragment = new EcgInstructionsFragment();
            fragment.mImage = image;
            fragment.mTitle = title;
            fragment.mText = text;

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);

            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "EcgInstructionsFragment");

            // Each field is restored only if its key is present; a missing key leaves that field
            // null on a recreated instance.
            if (savedInstanceState != null)
            {
                if (savedInstanceState.ContainsKey(EXTRA_IMAGE))
                {
                    mImage = savedInstanceState.GetString(EXTRA_IMAGE);
                }
                if (savedInstanceState.ContainsKey(EXTRA_TITLE))
                {
                    mTitle = savedInstanceState.GetString(EXTRA_TITLE);
                }
                if (savedInstanceState.ContainsKey(EXTRA_TEXT))
                {
                    mText = savedInstanceState.GetString(EXTRA_TEXT);
                }
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            Logger.Info("Enter");

            base.OnSaveInstanceState(outState);

            // Null or empty strings are not written, so an empty title comes back as null rather
            // than "" after recreation.
            if (!string.IsNullOrEmpty(mImage))
            {
                outState.PutString(EXTRA_IMAGE, mImage);
            }
            if (!string.IsNullOrEmpty(mTitle))
            {
                outState.PutString(EXTRA_TITLE, mTitle);
            }
            if (!string.IsNullOrEmpty(mText))
            {
                outState.PutString(EXTRA_TEXT, mText);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            // Tags crash reports with this screen's name, repeated here as well as in OnCreate.
            Bindings.CrashlyticsKit.Crashlytics.SetString("fragment", "EcgInstructionsFragment");

            var view = inflater.Inflate(Resource.Layout.EcgInstructionsFragment, container, false);

            try
            {
                mImageView = view.FindViewById<ImageView>(Resource.Id.ecg_instructions_image);
                // The drawable id comes from ResourceHelper.GetDrawableId using the Activity and
                // the image string.
                mImageView.SetImageResource(ResourceHelper.GetDrawableId(Activity, mImage));

                mTextViewTitle = view.FindViewById<TextView>(Resource.Id.ecg_instructions_title);
                mTextViewTitle.Text = mTitle;

                mTextViewText = view.FindViewById<TextView>(Resource.Id.ecg_instructions_text);
                mTextViewText.Text = mText;
            }
            catch (Exception ex)
            {
                // Any failure while finding or binding the views is passed to ManageError, and the
                // inflated view is still returned.
                ManageError(ex, null, true, true);
            }

            return view;
        }
    }
}
