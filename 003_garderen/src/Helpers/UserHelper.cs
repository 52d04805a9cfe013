/*
 * Holds the signed-in user and doctor in static properties and keeps the chosen working group and
 * the credentials in preferences through PreferenceHelper. LoginAsync fills CurrentUser or
 * CurrentDoctor and mirrors both into the offline cache, while Logout clears tokens, credentials
 * and both users. SelectWorkingGroup needs CurrentDoctor to be set, as it is after a doctor login.
 */
using Android.App;
using Android.Content;
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using garderen.Domain;
using garderen.Network;

namespace garderen.Helpers
{
	public static class UserHelper
	{
		public static User CurrentUser { get; set; }
		public static User CurrentDoctor { get; set; }
		
        /// <summary>
        /// Stored as JSON in preferences rather than in memory. Each get parses a new object, so
        /// changes to that object are not saved until it is assigned back.
        /// </summary>
        public static UserGroup CurrentWorkingGroup
        {
            get
            {
                string json = PreferenceHelper.Instance.GetString(PreferenceHelper.KEY_CURRENT_WORKING_GROUP);
                if (json == null)
                {
                    return null;
                }
                return JsonHelper.FromJson<UserGroup>(json);
            }
            set
            {
                PreferenceHelper.Instance.SetString(PreferenceHelper.KEY_CURRENT_WORKING_GROUP, value?.ToJson());
            }
        }

		public static void SaveCredentials(string username, string password, bool rememberMe = false)
		{
			PreferenceHelper.Instance.SetString(PreferenceHelper.KEY_USERNAME, username);
			PreferenceHelper.Instance.SetString(PreferenceHelper.KEY_PASSWORD, password);
			PreferenceHelper.Instance.SetBoolean(PreferenceHelper.KEY_REMEMBER_ME, rememberMe);
		}

		/// <summary>
		/// True only for a WebException that carries an HttpWebResponse with status 401. An error
		/// with no response, such as a refused connection, gives false.
		/// </summary>
		public static bool IsUnauthorized(Exception ex)
		{
			if (ex is WebException)
			{
				var we = ex as WebException;
				if (we.Response is HttpWebResponse)
				{
					var response = we.Response as HttpWebResponse;
					return response.StatusCode == HttpStatusCode.Unauthorized;
				}
			}
			return false;
		}

		public static int CalculateAge(DateTime birthdate)
		{
			var today = DateTime.Today;
			int age = today.Year - birthdate.Year;
			// Subtracts one year while this year's birthday is still ahead, because today minus
			// age years then falls before the birthdate. A leap-day birthdate counts as reached on
			// the day after the end of February in common years.
			if (birthdate > today.AddYears(-age))
			{
				age--;
			}
			return age;
		}

		public static void ResetCredentials()
		{
			PreferenceHelper.Instance.SetString(PreferenceHelper.KEY_USERNAME, null);
			PreferenceHelper.Instance.SetString(PreferenceHelper.KEY_PASSWORD, null);
			PreferenceHelper.Instance.SetBoolean(PreferenceHelper.KEY_REMEMBER_ME, false);
		}

        /// <summary>
        /// Passing false keeps the stored working group, so it can be preselected when a doctor
        /// signs in again.
        /// </summary>
        public static void Logout(bool clearWorkingGroup = true)
        {
            Logger.Info("Enter - Clear working group: {0}", clearWorkingGroup);
			Services.ResetTokens();
			ResetCredentials();
            CurrentUser = null;
			CurrentDoctor = null;
            if (clearWorkingGroup)
            {
                CurrentWorkingGroup = null;
            }
        }

		public async static Task<bool> LoginAsync(string username, string password, string apiUrl = null)
		{
			var user = await Services.LoginAsync(username, password, apiUrl);
			// A null user returns false and leaves all state untouched.
			if (user != null)
			{
				try
                {
                    // Ping errors are swallowed, so a failing ping never turns a successful login
                    // into a failure.
                    await Services.GetContentAsync("ping");
                }
                catch
                {
                }
    			// A doctor login keeps the existing CurrentUser, while a non-doctor login clears
    			// CurrentDoctor.
    			if (user.IsDoctor)
				{
					CurrentDoctor = user;
				}
				else
				{
					CurrentUser = user;
					CurrentDoctor = null;
				}
                // Both values are cached after every login, including a null doctor, so the
                // offline copy matches memory.
                OfflineHelper.Save(OfflineHelper.CURRENT_USER, CurrentUser);
                OfflineHelper.Save(OfflineHelper.CURRENT_DOCTOR, CurrentDoctor);
				return true;
			}
			return false;
		}

		public static void SelectWorkingGroup(Activity context, Action action)
		{
            Logger.Info($"Enter");
            Logger.Info("Doctor groups count: {0}", CurrentDoctor.UserGroups.Count);
            // A single group is chosen without a dialog and the action runs at once. With no
            // groups the dialog lists nothing, and OK stores null.
            if (CurrentDoctor.UserGroups.Count == 1)
            {
                Logger.Info($"Auto select the unique user group");
                CurrentWorkingGroup = CurrentDoctor.UserGroups[0];
                action?.Invoke();
                return;
            }

			var groups = CurrentDoctor.UserGroups.Select(i => i.Name).ToArray();
			var workingGroupName = groups.FirstOrDefault();
			var checkedItem = 0;
			// Preselects the stored group if its name is still offered; otherwise the first entry
			// stays selected.
			if (CurrentWorkingGroup != null && groups.Contains(CurrentWorkingGroup.Name))
			{
				workingGroupName = CurrentWorkingGroup.Name;
				checkedItem = Array.FindIndex(groups, i => i.Equals(workingGroupName));
			}

			var builder = new AlertDialog.Builder(context);
			builder.SetTitle(Translator.Translate("select_working_group_title"));
			builder.SetCancelable(false); // This blocks the 'BACK' button  
			builder.SetSingleChoiceItems(groups, checkedItem, (sender, e) =>
			{
				workingGroupName = groups[e.Which];
			});
			builder.SetPositiveButton(Translator.Translate("ok"), (sender, e) =>
			{
				// Looks the group up by name, so with duplicate names the first match wins. Since
				// the dialog cannot be cancelled, the action runs only from OK.
				CurrentWorkingGroup = CurrentDoctor.UserGroups.Where(i => i.Name.Equals(workingGroupName)).FirstOrDefault();
				action?.Invoke();
			});
			builder.Show();
		}
	}
}
