/*
 * Shows the signed-in user's profile details and lets the user replace the profile picture from
 * the camera or the gallery. The image button opens a dialog, and each choice first checks runtime
 * permissions on Android 6.0 and later, requesting them if needed; OnRequestPermissionsResult
 * resumes the same choice once all are granted. The picture app returns through OnActivityResult,
 * where PhotoHelper turns the result into a bitmap that is shown and saved as a string in
 * UserPreferences. OnPreDraw restores that saved string before the first draw. The camera file
 * path passes from TakePictureFromCamera to OnActivityResult through mProfileImagePath.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.Content;
using garderen.Droid.Helpers;
using garderen.Droid.Fragments;
using garderen.Helpers;
using garderen.Domain;
using Android.Support.V7.App;
using Android.Content;
using Android.Support.Design.Widget;
using Bindings.CrashlyticsKit;
using Com.Bumptech.Glide;

namespace garderen.Droid.Activities
{
    [Activity(Label = "ProfileActivity", ConfigurationChanges = (ConfigChanges.Orientation | ConfigChanges.ScreenSize))]
    public class ProfileActivity : BaseActivity, ViewTreeObserver.IOnPreDrawListener
    {
        /// <summary>
        /// File name prefix for camera pictures, followed by a timestamp.
        /// </summary>
        protected const string PROFILE_IMAGE_NAME = "profile";

        /// <summary>
        /// Each code serves both as the activity request code and as the permission request code,
        /// so OnActivityResult and OnRequestPermissionsResult tell the two flows apart with the
        /// same values.
        /// </summary>
        public const int REQUEST_CAMERA = 0;
        public const int REQUEST_GALLERY = 1;

        /// <summary>
        /// Set just before the camera is launched and read when its result comes back; the camera
        /// writes the full image to this path.
        /// </summary>
        protected string mProfileImagePath;
        protected ImageView mUserImage;
        protected TextView mFirstName;
        protected TextView mLastName;
        protected TextView mUsername;
        protected TextView mEmail;
        protected TextView mBirthDate;
        protected TextView mGender;
        protected TextView mHeight;
        protected FloatingActionButton mEditImage;
        protected FloatingActionButton mEdit;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Logger.Info("Enter");

            base.OnCreate(savedInstanceState);
            Crashlytics.SetString("activity", "ProfileActivity");
            SetContentView(Resource.Layout.ProfileActivity);

            try
            {
                // Any exception raised while filling the fields goes to ManageError, leaving the
                // remaining fields and buttons unset.
                Initialize(String.Format("{0} {1}", UserHelper.CurrentUser.FirstName, UserHelper.CurrentUser.LastName), HomeButtonStyles.Back);

                mUserImage = FindViewById<ImageView>(Resource.Id.profile_image);
                // The saved image is applied in OnPreDraw, once the view is about to be drawn,
                // rather than here.
                mUserImage.ViewTreeObserver.AddOnPreDrawListener(this);

                mFirstName = FindViewById<TextView>(Resource.Id.profile_firstname);
                mFirstName.Text = UserHelper.CurrentUser.FirstName;

                mLastName = FindViewById<TextView>(Resource.Id.profile_lastname);
                mLastName.Text = UserHelper.CurrentUser.LastName;

                mUsername = FindViewById<TextView>(Resource.Id.profile_username);
                mUsername.Text = UserHelper.CurrentUser.Username;

                mEmail = FindViewById<TextView>(Resource.Id.profile_email);
                mEmail.Text = UserHelper.CurrentUser.Email;

                mBirthDate = FindViewById<TextView>(Resource.Id.profile_birthdate);
                // Formatted with the current culture's short date pattern.
                mBirthDate.Text = UserHelper.CurrentUser.BirthDate.ToShortDateString();

                // Gender and height are filled only when UserInfo exists; otherwise their views
                // keep the layout's text.
                if (UserHelper.CurrentUser.UserInfo != null)
                {
                    mGender = FindViewById<TextView>(Resource.Id.profile_gender);
                    // Any value other than Sex.Male is shown as female.
                    mGender.Text = UserHelper.CurrentUser.UserInfo.Sex == Sex.Male ? GetString(Resource.String.male) : GetString(Resource.String.female); ;
                    
                    mHeight = FindViewById<TextView>(Resource.Id.profile_height);

                    if (UserHelper.CurrentUser.UserInfo.Height != null)
                    {
                        // Height is converted through this measurement type and shown with its
                        // unit. The format "#,0.##" groups thousands and keeps at most two
                        // decimals, so 180 shows as "180" and 175.456 as "175.46".
                        MeasurementType measurementType = SharedData.GetMeasurementTypeByID("bb4b1c95-89ba-4795-a497-3a2e5b4b2605");

                        var value = measurementType.ConvertValue(UserHelper.CurrentUser.UserInfo.Height.Value);
                        mHeight.Text = String.Format("{0} {1}", value.ToString("#,0.##"), measurementType.GetMeasurementUnit());
                    }
                    else
                    {
                        mHeight.Text = "-";
                    }
                }

                mEditImage = FindViewById<FloatingActionButton>(Resource.Id.profile_edit_image);
                mEditImage.Click += (sender, e) =>
                {
                    // Camera is the positive button and gallery the negative one; dismissing the
                    // dialog starts neither.
                    Android.Support.V7.App.AlertDialog.Builder builder = new Android.Support.V7.App.AlertDialog.Builder(this);
                    builder.SetTitle(Resource.String.question);
                    builder.SetMessage(Resource.String.take_picture_question);
                    builder.SetPositiveButton(Resource.String.camera, (senderAlert, args) => {
                        TryTakePictureFromCamera();
                    });
                    builder.SetNegativeButton(Resource.String.gallery, (senderAlert, args) => {
                        TryTakePictureFromGallery();
                    });

                    builder.Create().Show();
                };

                mEdit = FindViewById<FloatingActionButton>(Resource.Id.profile_edit);
                mEdit.Click += (sender, e) =>
                {
                    StartActivity(new Intent(this, typeof(PatientEditProfileActivity)));
                };
                // The edit button is made visible only when a doctor is signed in; otherwise it
                // keeps the layout's visibility.
                if (UserHelper.CurrentDoctor != null)
                {
                    mEdit.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Runs before the first draw and sets the saved image if there is one, then unregisters
        /// itself so it runs only once; returning true lets the draw go ahead.
        /// </summary>
        public bool OnPreDraw()
        {
            if (!String.IsNullOrEmpty(UserPreferences.Instance.ImageAsString))
            {
                mUserImage.SetImageBitmap(PhotoHelper.StringToBitmap(UserPreferences.Instance.ImageAsString));
            }

            mUserImage.ViewTreeObserver.RemoveOnPreDrawListener(this);

            return true;
        }

        private void ShowUserProfileImage(Android.Net.Uri contentUri)
        {
            Logger.Info("Enter");

            var targetW = mUserImage.MeasuredWidth;
            var targetH = mUserImage.MeasuredHeight;

            var selectedImagePath = contentUri.ToString();
            if (selectedImagePath.StartsWith("file://", StringComparison.InvariantCultureIgnoreCase))
            {
                selectedImagePath = selectedImagePath.Replace("file://", "");
            }
            if (selectedImagePath.StartsWith("content:", StringComparison.InvariantCultureIgnoreCase))
            {
                Glide.With(this).Load(selectedImagePath).CenterCrop().Override(targetW, targetH).Into(mUserImage);
            }
            else
            {
                Glide.With(this).Load(new Java.IO.File(selectedImagePath)).CenterCrop().Override(targetW, targetH).Into(mUserImage);
            }
        }

        /// <summary>
        /// True only when some activity can handle the image capture intent; a failed query goes to
        /// ManageError and counts as false.
        /// </summary>
        protected bool CanTakePictures() 
        {
            Logger.Info("Enter");
            try
            {
                var intent = new Intent(MediaStore.ActionImageCapture);
                var availableActivities = PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                return availableActivities != null && availableActivities.Count > 0;
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }

            return false;
        }

        protected void TryTakePictureFromGallery()
        {
            Logger.Info("Enter");
            try
            {
                // Before Android 6.0 permissions are granted at install time, so the gallery opens
                // directly.
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    TakePictureFromGallery();
                }
                else
                {
                    // Both storage permissions must be granted; if either is missing, both are
                    // requested and OnRequestPermissionsResult continues under REQUEST_GALLERY.
                    if ((ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted) && (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted))
                    {
                        TakePictureFromGallery();
                    }
                    else
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, REQUEST_GALLERY);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        private void TakePictureFromGallery()
        {
            Logger.Info("Enter");
            try
            {
                Intent intent = new Intent();
                // Asks for any image content, wrapped in a chooser so the user picks the app that
                // supplies it.
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, GetString(Resource.String.select_photo)), REQUEST_GALLERY);
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        private void TryTakePictureFromCamera()
        {
            Logger.Info("Enter");
            try
            {
                if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                {
                    TakePictureFromCamera();
                }
                else
                {
                    // The camera and both storage permissions are needed; if any one is missing,
                    // all three are requested under REQUEST_CAMERA.
                    if ((ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) == Permission.Granted)
                         && (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) == Permission.Granted)
                        && (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) == Permission.Granted))
                    {
                        TakePictureFromCamera();
                    }
                    else
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera, Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage }, REQUEST_CAMERA);
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        private void TakePictureFromCamera()
        {
            Logger.Info("Enter");
            try
            {
                // When no camera app can take the intent, nothing happens and no message is shown.
                if (CanTakePictures())
                {
                    Intent takePictureIntent = new Intent(MediaStore.ActionImageCapture);
                    // A fresh path is made for every capture, so earlier pictures are not
                    // overwritten; two captures within the same second get the same name.
                    UpdateProfileImageFilePath();
                    var contentUri = Android.Net.Uri.FromFile(new Java.IO.File(mProfileImagePath));
                    // EXTRA_OUTPUT tells the camera app to write the full picture to that file
                    // instead of returning a thumbnail.
                    takePictureIntent.PutExtra(MediaStore.ExtraOutput, contentUri);
                    StartActivityForResult(takePictureIntent, REQUEST_CAMERA);
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        /// <summary>
        /// Builds the path from the pictures directory, then profile_ and a yyyyMMdd_HHmmss
        /// timestamp of local time, with a .jpg extension.
        /// </summary>
        private void UpdateProfileImageFilePath()
        {
            Java.IO.File storageDir = UIHelper.GetDirectoryForPictures(this);

            mProfileImagePath = String.Format("{0}/{1}_{2}.jpg", storageDir.Path, PROFILE_IMAGE_NAME, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
        }

        /// <summary>
        /// Produces the same kind of path as UpdateProfileImageFilePath but returns it without
        /// storing it in mProfileImagePath.
        /// </summary>
        private string GetImageFilePath()
        {
            Java.IO.File storageDir = UIHelper.GetDirectoryForPictures(this);

            return String.Format("{0}/{1}_{2}.jpg", storageDir.Path, PROFILE_IMAGE_NAME, DateTime.Now.ToString("yyyyMMdd_HHmmss"));
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            Logger.Info("Enter");

            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                // A cancelled or failed pick leaves the current image and the saved string
                // unchanged.
                if (resultCode == Result.Ok)
                {
                    var targetW = mUserImage.Height;
                    var targetH = mUserImage.Width;

                    if (requestCode == REQUEST_GALLERY)
                    {
                        var galleryBitmap = PhotoHelper.ManageGalleryResult(data, this);
                        mUserImage.SetImageBitmap(galleryBitmap);

                        // The bitmap is saved as a string so OnPreDraw can restore it the next
                        // time the profile opens.
                        UserPreferences.Instance.ImageAsString = PhotoHelper.BitmapToString(galleryBitmap);
                        UserPreferences.Instance.Save();
                    }
                    else if (requestCode == REQUEST_CAMERA)
                    {
                        // Reads the file the camera wrote to the path chosen in
                        // TakePictureFromCamera.
                        var cameraBitmap = PhotoHelper.ManageCameraResult(mProfileImagePath, this);
                        mUserImage.SetImageBitmap(cameraBitmap);

                        UserPreferences.Instance.ImageAsString = PhotoHelper.BitmapToString(cameraBitmap);
                        UserPreferences.Instance.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                ManageError(ex);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            Logger.Info("Enter");

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // A single denied permission ends the flow without retrying or telling the user;
            // otherwise the request code chooses which picker to reopen.
            foreach (var grantResult in grantResults)
            {
                if (grantResult == Permission.Denied)
                {
                    return;
                }
            }

            if (requestCode == REQUEST_CAMERA)
            {
                TakePictureFromCamera();
            }
            else if (requestCode == REQUEST_GALLERY)
            {
                TakePictureFromGallery();
            }
        }
    }
}
