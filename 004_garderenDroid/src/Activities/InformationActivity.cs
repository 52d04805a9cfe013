/*
 * Shows an about screen whose logo and text views open web pages in the browser, and whose version
 * label shows the installed package's version name. OnCreate attaches each view to one of three
 * handlers; each handler builds an http address from a string resource and starts an ACTION_VIEW
 * intent. Any exception thrown while looking up or wiring the views is passed to ManageError, so
 * the screen still opens.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Views;
using Android.Net;
using Android.Text.Method;

using garderen.Droid.Helpers;
using garderen.Helpers;

namespace garderen.Droid.Activities
{
	[Activity(Label = "InformationActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class InformationActivity : BaseActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			Logger.Info("Enter");

			base.OnCreate(savedInstanceState); 

			Bindings.CrashlyticsKit.Crashlytics.SetString("activity", "InformationActivity");

			SetContentView(Resource.Layout.InformationActivity);

			try
			{
				ImageView galmetix = FindViewById<ImageView>(Resource.Id.info_galmetix);
				// The image and the text link both go to the same page through the parameterless
				// handler, so each needs a delegate wrapper.
				galmetix.Click += delegate 
				{
					OpenGalmetixWebSite();
				};

				TextView website = FindViewById<TextView>(Resource.Id.info_website);
				website.Click += delegate
				{
					OpenGalmetixWebSite();
				};

				ImageView poweredByAlneTra = FindViewById<ImageView>(Resource.Id.info_chroniccare);
				// This handler has the EventHandler signature, so it is attached to Click
				// directly, without a wrapper.
				poweredByAlneTra.Click += OpenAlneTraWebSite;

				TextView poweredByLorverel = FindViewById<TextView>(Resource.Id.info_poweredby);
				poweredByLorverel.Click += OpenLorverelWebSite;

				TextView version = FindViewById<TextView>(Resource.Id.info_version);
				// Fills the app_version_format resource with VersionName from the package manager;
				// the flags value 0 asks for no extra package details.
				version.Text = string.Format(GetString(Resource.String.app_version_format), PackageManager.GetPackageInfo(PackageName, 0).VersionName);
			}
			catch (Exception ex)
			{ 
				ManageError(ex);
			}
		}

		protected void OpenGalmetixWebSite()
		{
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(string.Format("http://{0}", GetString(Resource.String.website)))));
		}

		protected void OpenLorverelWebSite(object sender, EventArgs e)
		{
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(string.Format("http://{0}", GetString(Resource.String.website_biomed)))));
		}

		protected void OpenAlneTraWebSite(object sender, EventArgs e)
		{
			StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(string.Format("http://{0}", GetString(Resource.String.website_chroniccare)))));
		}
	}
}
