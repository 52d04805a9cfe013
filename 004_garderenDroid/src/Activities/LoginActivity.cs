/*
 * Signs a user in, either online through UserHelper or offline by matching the last saved
 * credentials, then loads shared reference lists and routes to the next screen. OnCreate restores
 * saved credentials; when both are present it hides the form and starts DoLogin at once, and the
 * login button and Enter on the password field do the same. DoLogin calls LoginAsync, which falls
 * back to LoginOffline when no network is available, then LoadDataAsync, which fills the
 * SharedData lists from the API or from OfflineHelper's cache. Where the user lands depends on
 * whether they are a doctor, whether a caller is waiting for a result, and the current working
 * group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.Views.InputMethods;
using Java.Security;
using Bindings.CrashlyticsKit; 

using garderen.Domain;
using Range = garderen.Domain.Range;
using garderen.Droid.Helpers;
using garderen.Helpers;
using garderen.Network;

namespace garderen.Droid.Activities
{
	[Activity(Label = "LoginActivity", ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class LoginActivity : BaseActivity, View.IOnKeyListener
	{
		/// <summary>
		/// Read from preferences once in OnCreate and passed to UserHelper.LoginAsync on every
		/// attempt.
		/// </summary>
		protected string mServerUrl;

		private EditText mUsername;
		private EditText mPassword;
		private Button mLoginButton;
		private TextView mConfiguration;
		private TableLayout mTable;
		private ImageView mLiveCapture; 
		private ImageView mAlneTra;
		private ImageView mGalmetix;

		protected override void OnCreate(Bundle savedInstanceState)
		{  
			Logger.Info("Enter");

			base.OnCreate(savedInstanceState);

			Crashlytics.SetString("activity", "LoginActivity");

			mServerUrl = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_SERVER_URL", "https://livecapture.example/live_capture/");

			SetContentView(Resource.Layout.LoginActivity);

			try
			{
				Initialize(null, HomeButtonStyles.None);

				mGalmetix = FindViewById<ImageView>(Resource.Id.login_galmetix);
				mGalmetix.Click += ShowInformation;

				mAlneTra = FindViewById<ImageView>(Resource.Id.login_chroniccare);
				mAlneTra.Click += ShowInformation;

				mTable = FindViewById<TableLayout>(Resource.Id.login_table);

				mLiveCapture = FindViewById<ImageView>(Resource.Id.login_livecapture);
				mLiveCapture.Click += ShowInformation;

				mUsername = FindViewById<EditText>(Resource.Id.login_username);
				string username = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_USERNAME", null);
				mUsername.Text = username;

				mPassword = FindViewById<EditText>(Resource.Id.login_password);
				string password = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_PASSWORD", null);
				mPassword.Text = password;
				// The password field uses the same typeface as the username field, so both fields
				// look alike.
				mPassword.Typeface = mUsername.Typeface;
				// Registers this activity as the key listener so that OnKey can start a login on
				// Enter.
				mPassword.SetOnKeyListener(this);

				mLoginButton = FindViewById<Button>(Resource.Id.login_button);
				mLoginButton.Click += delegate
				{
					DoLogin();
				};

				string serverUrl = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_SERVER_URL", "https://livecapture.example/live_capture/");
				// Points Services at the stored server URL before any request is made; the
				// configuration dialog below can change it later.
				Services.SetDefaultApiUrl(serverUrl);

				mConfiguration = FindViewById<TextView>(Resource.Id.login_configuration);
				// The view is Invisible, so it still takes up layout space, and its click handler
				// stays attached.
				mConfiguration.Visibility = ViewStates.Invisible;
				mConfiguration.Click += delegate
				{
					AlertDialog.Builder builder = new AlertDialog.Builder(this);
					builder.SetTitle(Resource.String.server_url);

					View view = LayoutInflater.From(this).Inflate(Resource.Layout.Configuration, null);
					builder.SetView(view);

					EditText editText = view.FindViewById<EditText>(Resource.Id.configuration_server_url);
					// The URL is read again on each click, so the dialog shows the latest saved
					// value rather than the one read in OnCreate.
					serverUrl = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_SERVER_URL", "https://livecapture.example/live_capture/");
					editText.Text = serverUrl;

					builder.SetNegativeButton(Resource.String.cancel, delegate { });
					builder.SetPositiveButton(Resource.String.ok, delegate (object obj, DialogClickEventArgs args)
					{
						// OK saves the edited URL and applies it to Services at once; Cancel
						// leaves both unchanged.
						PreferenceHelper.Instance.SetString("SHARED_PREFERENCES_SERVER_URL", editText.Text);
						Services.SetDefaultApiUrl(editText.Text);
					});

					builder.Show();
				};

				// Clears any earlier session, so DoLogin's checks of CurrentUser and CurrentDoctor
				// only see the result of this login.
				UserHelper.CurrentUser = null;
				UserHelper.CurrentDoctor = null;

				if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
				{
					// Auto-login: the form stays hidden while the saved credentials are tried, and
					// DoLogin shows it again through EnableGUI(true) when the login fails while
					// online.
					EnableGUI(false);

					DoLogin();
				}
			}
			catch (Exception ex)
			{ 
				ManageError(ex);
			}
		} 

		protected override void OnResume()
		{ 
			Logger.Info("Enter");

			base.OnResume(); 

			Crashlytics.SetString("activity", "LoginActivity");
		}

		protected void EnableGUI(bool enable)
		{
			Logger.Info("Enter");

			// Gone rather than Invisible, so the hidden views give up their layout space while the
			// login runs.
			ViewStates visibility = enable ? ViewStates.Visible : ViewStates.Gone;

			mGalmetix.Visibility = visibility;
			mAlneTra.Visibility = visibility;
			mTable.Visibility = visibility;
			mLoginButton.Visibility= visibility;
			mLiveCapture.Visibility = visibility;
		} 

		public bool OnKey(View v, [GeneratedEnum] Keycode keyCode, KeyEvent e)
		{
			Logger.Info("Enter");

			// Only an Enter key-down on the password field is consumed; returning true ends
			// handling there, and every other key falls through to default processing.
			if ((v == mPassword) && (e.Action == KeyEventActions.Down) && (keyCode == Keycode.Enter))
			{
				DoLogin();

				return true;
			}

			return false;
		}

		protected async Task DoLogin()
		{
			Logger.Info("Enter");

			// CHECK Check if credentials are completed 

			if (string.IsNullOrEmpty(mUsername.Text) || string.IsNullOrEmpty(mPassword.Text))
			{
				// An empty username or password stops the flow here, before any network call.
				ShowMessage(Resources.GetString(Resource.String.login_mandatory_credentials));

				return;
			}

			// STEP 1 Login and validate credentials

			bool loginSuccess = false;

			loginSuccess = await LoginAsync();

			// CHECK If DVS wants to login into the patient's app

			if ((CallingActivity != null) && (UserHelper.CurrentDoctor != null))
			{
				// A doctor account that signs in while a caller waits for a result is logged out,
				// and the attempt counts as failed.
				UserHelper.Logout(true);

				loginSuccess = false;
			}

			// CHECK If login was successful

			if (loginSuccess)
			{
				// CHECK Load data from API when connection

				SharedData.Ranges.Clear();
				// Ranges are cleared so LoadDataAsync fetches them again; categories and types are
				// fetched only while their lists are empty.
				await LoadDataAsync();
	
				// Credentials are saved only after a successful login, and LoginOffline compares
				// against these saved values later.
				UserHelper.SaveCredentials(mUsername.Text, mPassword.Text, false);

				User currentUser = null;

				// CurrentUser takes priority over CurrentDoctor, both for the crash-report
				// identity and for routing.
				if (UserHelper.CurrentUser != null)
				{
					currentUser = UserHelper.CurrentUser;
				}
				else if (UserHelper.CurrentDoctor != null)
				{
					currentUser = UserHelper.CurrentDoctor;
				}

				if (currentUser != null)
				{
					Crashlytics.SetUserIdentifier(currentUser.Username);
					Crashlytics.SetUserEmail(currentUser.Email);
					Crashlytics.SetUserName(string.Format("{0} {1}", currentUser.FirstName, currentUser.LastName));

					if (currentUser.IsDoctor)
					{
						if (UserHelper.CurrentWorkingGroup != null)
						{
							// A doctor whose saved working group is still one of their groups goes
							// straight to HomeActivity; otherwise a group must be picked first,
							// and the callback navigates once a group is selected.
							if (currentUser.UserGroups.Contains(UserHelper.CurrentWorkingGroup))
							{
								StartActivity(typeof(HomeActivity));
								Finish();
							}
							else
							{
								UserHelper.SelectWorkingGroup(this, delegate 
								{ 
									StartActivity(typeof(HomeActivity));
									Finish();
								});
							}
						}
						else
						{
							UserHelper.SelectWorkingGroup(this, delegate 
							{ 
								StartActivity(typeof(HomeActivity));
								Finish();
							});
						}
	 
					}
					else if (CallingActivity != null) // DVS wants to login into the patient's app
					{
						// When a caller is waiting for a result, it gets Ok back instead of the
						// patient screen opening.
						SetResult(Result.Ok);
						Finish();
					}
					else
					{
						StartActivity(typeof(PatientMainActivity));
						Finish();
					}
				}
				else
				{
					EnableGUI(true);

					ShowToast(GetString(Resource.String.login_failed));
				}
			}
			else
			{
				// A failed login while online, or with the state LoginNeeded, means the
				// credentials were rejected, so the form comes back with a toast; otherwise the
				// services-unavailable screen is shown and the form stays hidden.
				if (await NetworkHelper.IsOnline() || (NetworkHelper.GetLatestState() == NetworkStates.LoginNeeded))
				{
					EnableGUI(true);

					ShowToast(GetString(Resource.String.login_failed));
				}
				else
				{
					UIHelper.ShowServicesUnavailable(this);
				}
			} 
		}

		/// <summary>
		/// Returns true when the server accepts the login or the offline match succeeds. An
		/// unauthorized WebException shows the check-credentials message; other web errors fall
		/// back to offline login when there is no network and go to ManageError otherwise. The
		/// finally block always clears the loading state.
		/// </summary>
		protected async Task<bool> LoginAsync()
		{
			Logger.Info("Enter");

			try
			{
				SetLoading(true);

				// CHECK Login 

				if (await UserHelper.LoginAsync(mUsername.Text, mPassword.Text, mServerUrl))
				{
					return true;
				}

				// When the server answers false, the offline check runs only if there is no
				// network; a rejection while online reaches the final return false.
				if (!await NetworkHelper.IsOnline())
				{
					return LoginOffline();
				}
			}
			catch (WebException ex)
			{
				if (UserHelper.IsUnauthorized(ex))
				{
					ShowMessage(GetString(Resource.String.login_check_credentials));
				}
				else
				{
					if (!await NetworkHelper.IsOnline())
					{
						return LoginOffline();
					}
					else
					{
						ManageError(ex, null, true, false);
					}
				} 

				return false;
			}
			catch (Exception ex)
			{
				ManageError(ex, null, true, false);

				return false;
			}
			finally
			{
				SetLoading(false);
			} 

			// Reached only when the server rejected the login while the device is online.
			return false;
		}
		protected bool LoginOffline()
		{
			Logger.Info("Enter");

			string username = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_USERNAME", null);
			string password = PreferenceHelper.Instance.GetString("SHARED_PREFERENCES_PASSWORD", null);

			// Both fields must match the stored values exactly and case-sensitively; a null stored
			// value makes Equals return false. For example, stored "ann" and typed "Ann" gives
			// false.
			if (mUsername.Text.Equals(username) && mPassword.Text.Equals(password)) 
			{
				// Restores the user objects cached under these keys as the session for the offline
				// login.
				UserHelper.CurrentUser = OfflineHelper.Get<User>("CURRENT_USER");
				UserHelper.CurrentDoctor = OfflineHelper.Get<User>("CURRENT_DOCTOR");

				Logger.Warn("Offline: true");

				return true;
			}

			Logger.Info("Offline: false");

			return false;
		}

		/// <summary>
		/// Fills SharedData.Ranges, MeasurementCategories and MeasurementTypes, drops excluded
		/// categories, sorts the lists and caches them for offline use. On a WebException while
		/// offline it reopens login, retries the whole method, or restores the cached lists,
		/// depending on the last network state.
		/// </summary>
		protected async Task LoadDataAsync()
		{
			Logger.Info("Enter");

			try
			{
				SetLoading(true);

				// STEP 3 Load ranges 

				if (SharedData.Ranges.Count == 0)
				{
					List<Range> ranges = (await Services.GetPagedListAsync<Range>("ranges")).ToList();

					foreach (Range range in ranges)
					{
						// Sorts each range's items ascending by Min; for example, items with Min
						// 70, 10 and 40 end up as 10, 40, 70.
						range.RangeItems.Sort(delegate (RangeItem a, RangeItem b)
						{
							return a.Min.CompareTo(b.Min);
						});
					}

					SharedData.Ranges.Clear();
					SharedData.Ranges.AddRange(ranges);
				}
 
				// STEP 4 Load measurements categories and types

				List<string> excludedMeasurementCategoryCodes = new List<string>(Constants.EXCLUDED_MEASUREMENT_CATEGORY_CODES);

				// A category is dropped when its Code is in the exclusion list built from
				// Constants.EXCLUDED_MEASUREMENT_CATEGORY_CODES.
				if (SharedData.MeasurementCategories.Count == 0)
				{
					List<MeasurementCategory> measurementCategories = (await Services.GetPagedListAsync<MeasurementCategory>("measurementCategories")).ToList();

					SharedData.MeasurementCategories.Clear();

					// The loop runs backwards so that RemoveAt never shifts indexes that are still
					// to be visited.
					for (int i = measurementCategories.Count - 1; i >= 0; i--)
					{
						if (excludedMeasurementCategoryCodes.Contains(measurementCategories[i].Code))
						{
							measurementCategories.RemoveAt(i);
						}
					}

					SharedData.MeasurementCategories.AddRange(measurementCategories);
				}

				// This sort runs even when the list already held items, ordering by TranslatedName
				// while ignoring case, so "alpha" comes before "Beta".
				SharedData.MeasurementCategories.Sort(delegate (MeasurementCategory a, MeasurementCategory b)
				{
					return String.Compare(a.TranslatedName, b.TranslatedName, StringComparison.OrdinalIgnoreCase);
				});

				if (SharedData.MeasurementTypes.Count == 0)
				{
					List<MeasurementType> measurementTypes = (await Services.GetPagedListAsync<MeasurementType>("measurementTypes")).ToList();

					SharedData.MeasurementTypes.Clear();

					for (int i = measurementTypes.Count - 1; i >= 0; i--)
					{
						// Types are filtered by their parent category's Code, so every type of an
						// excluded category is dropped as well.
						if (excludedMeasurementCategoryCodes.Contains(measurementTypes[i].MeasurementCategory.Code))
						{
							measurementTypes.RemoveAt(i);
						}
					}

					SharedData.MeasurementTypes.AddRange(measurementTypes);
					// Types are sorted by GetOrder only when they have just been loaded.
					SharedData.MeasurementTypes.Sort(delegate (MeasurementType a, MeasurementType b)
					{
						return a.GetOrder().CompareTo(b.GetOrder());
					});
				}

				// STEP 5 Save shared lists in the device in case of no internet connection

				OfflineHelper.Save("RANGES", SharedData.Ranges);
				// These cached lists are what the default branch of the WebException handler
				// restores when the device is offline.
				OfflineHelper.Save("MEASUREMENT_CATEGORIES", SharedData.MeasurementCategories);
				OfflineHelper.Save("MEASUREMENT_TYPES", SharedData.MeasurementTypes);
			}
			catch (WebException ex)
			{
				if (!await NetworkHelper.IsOnline())
				{
					// LoginNeeded reopens the login screen; LoginRenewed runs the whole load
					// again; any other state restores all three lists from the offline cache.
					switch (NetworkHelper.GetLatestState())
					{
						case NetworkStates.LoginNeeded:
							{
								UIHelper.ShowLoginActivity(this, true);
							}
							break;

						case NetworkStates.LoginRenewed:
							{
								await LoadDataAsync();
							}
							break;

						default:
							{
								SharedData.Ranges.Clear();
								SharedData.Ranges.AddRange(OfflineHelper.Get<List<Range>>("RANGES"));

								SharedData.MeasurementCategories.Clear();
								SharedData.MeasurementCategories.AddRange(OfflineHelper.Get<List<MeasurementCategory>>("MEASUREMENT_CATEGORIES"));

								SharedData.MeasurementTypes.Clear();
								SharedData.MeasurementTypes.AddRange(OfflineHelper.Get<List<MeasurementType>>("MEASUREMENT_TYPES"));
							}
							break;
					}
				}
				else
				{
					ManageError(ex);
				}
			}
			catch (Exception ex)
			{
				ManageError(ex);
			}
			finally
			{ 
				SetLoading(false);
			}
		} 

		/// <summary>
		/// One handler shared by the three logo images, all of which open the information screen.
		/// </summary>
		private void ShowInformation(object sender, EventArgs e)
		{
			StartActivity(new Intent(this, typeof(InformationActivity)));
		}
	}
}
