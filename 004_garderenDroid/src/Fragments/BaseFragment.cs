namespace garderen.Droid.Fragments
{
	using System;
	using Android.Support.V4.App;
	using Android.Views.Animations;
	using Android.Widget;
	using garderen.Helpers;
	using garderen.Droid.Activities;
	using garderen.Domain;
	using garderen.Droid.Helpers;

	/// <summary>
	/// Shared base that routes messages, errors, loading state, title and navigation to the hosting
	/// activity.
	/// </summary>
	public class BaseFragment : Android.Support.V4.App.Fragment
	{
		#region Methods
		/// <summary>
		/// Uses this to avoid the fade animation between fragments and make back navigation.
		/// </summary>
		/// <returns>The create animation.</returns>
		/// <param name="transit">Transit.</param>
		/// <param name="enter">If set to <c>true</c> enter.</param>
		/// <param name="nextAnim">Next animation.</param>
		public override Animation OnCreateAnimation(int transit, bool enter, int nextAnim)
		{
			// When animations are disabled the duration is set to zero rather than returning null,
			// so the transition still runs but finishes instantly.
			var animation = base.OnCreateAnimation(transit, enter, nextAnim);
			if (animation != null && UIHelper.DisableFragmentAnimations)
			{
				animation.Duration = 0;
				return animation;
			}
			else
			{
				return animation;
			}
		}

		/// <summary>
		/// Shows the message.
		/// </summary>
		/// <param name="message">Message.</param>
		public void ShowMessage(string message)
		{
			Logger.Info("Message: {0}", message);
			UIHelper.ShowMessage(this.Activity, message);
		}

		/// <summary>
		/// Manages the error.
		/// </summary>
		/// <param name="exception">Exception.</param>
		/// <param name="title">Title.</param>
		/// <param name="showAlert">If set to <c>true</c> show alert.</param>
		public void ManageError(System.Exception exception, string title = null, bool showAlert = true, bool manageUnauthorized = true)
		{
			// The host activity must be a BaseActivity for this call; skipped when detached, as in
			// SetLoading.
			Logger.Info("Enter");
			(this.Activity as BaseActivity)?.ManageError(exception, title, showAlert, manageUnauthorized);
		}

		/// <summary>
		/// Shows the toast.
		/// </summary>
		/// <param name="message">Message.</param>
		/// <param name="duration">Duration.</param>
		public void ShowToast(string message, ToastLength duration = ToastLength.Short)
		{
			Logger.Info("Message: {0}", message);
			UIHelper.ShowToast(this.Activity, message, duration);
		}

		/// <summary>
		/// Shows the fragment.
		/// </summary>
		/// <param name="fragment">Fragment.</param>
		/// <param name="addToStack">If set to <c>true</c> add to stack.</param>
		public void ShowFragment(Android.Support.V4.App.Fragment fragment, bool addToStack = true, bool clearBackStack = false, bool duplicates = false)
		{
			Logger.Info("Fragment: {0}", fragment);
			UIHelper.ShowFragment(this.Activity as Android.Support.V7.App.AppCompatActivity, Resource.Id.container, fragment, addToStack, clearBackStack, duplicates);
		}

		/// <summary>
		/// Shows a child fragment.
		/// </summary>
		/// <param name="fragment">The fragment the be added.</param>
		/// <param name="addToStack">true or false if you want the child fragment added to the backstack.</param>
		public void ShowChildFragment(Android.Support.V4.App.Fragment fragment, bool addToStack)
		{
			Logger.Info("Fragment: {0}", fragment);
			UIHelper.ShowChildFragment(this, Resource.Id.container, fragment, addToStack);
		}
		
		/// <summary>
		/// Sets the loading.
		/// </summary>
		/// <param name="isLoading">If set to <c>true</c> is loading.</param>
		public void SetLoading(bool isLoading, string text = null)
		{
			Logger.Info("Loading: {0}", isLoading);
			// Does nothing once the fragment is detached, so a load that finishes after leaving
			// the screen cannot reach the activity.
			if (this.Activity != null)
			{
				(this.Activity as BaseActivity).SetLoading(isLoading, text);
			}
		}

		/// <summary>
		/// Sets the title.
		/// </summary>
		/// <param name="title">Title.</param>
		public void SetTitle(string title, int icon = 0)
		{
			Logger.Info("Title: {0}", title);
			// Skipped when detached, as in SetLoading.
			if (Activity != null)
			{
				(Activity as BaseActivity).SetTitle(title, icon);
			}
		}
		#endregion
	}
}
