using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;

namespace garderen.Droid.Helpers
{
    /// <summary>
    /// Builds notifications and makes sure their channel exists first on Android 8.0 and later.
    /// </summary>
    public static class NotificationHelper
    {
        #region Const Variables

        private const string NOTIFICATION_CHANNEL_ID_SUFFIX = "notification_channel_id";

        #endregion // Const Variables

        #region Public Methods

        /// <summary>
        /// Build a base notification
        /// </summary>
        /// <param name="context"></param>
        /// <param name="channelIdSuffix"></param>
        /// <param name="channelName"></param>
        /// <param name="contentTitle">It is the title (first line of text) for large notification</param>
        /// <param name="contentText">It is the text (second line of text) for large notification</param>
        /// <param name="iconResId">A resource icon</param>
        /// <returns></returns>
        public static NotificationCompat.Builder BuildBaseNotification(Context context, string contentTitle, 
            string contentText, int iconResId, string channelIdSuffix = null, string channelName = null)
        {
            // Channel id is the package name plus the suffix, e.g.
            // "com.app.notification_channel_id" when no suffix is given.
            var channelId = GetChannelId(context, channelIdSuffix);

            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.O)
            {
                // Create NotificationChannel, but only on API 26+ since the NotificationChannel class is new and not in the support library
                var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                // An existing channel is left untouched, so later name or vibration changes for
                // the same id have no effect.
                if (notificationManager.GetNotificationChannel(channelId) == null)
                {
                    if (channelName == null)
                    {
                        channelName = GetDefaultChannelName(context);
                    }
                    var notificationChannel = new NotificationChannel(channelId, channelName, NotificationImportance.Default);
                    notificationChannel.EnableVibration(true);
                    notificationManager.CreateNotificationChannel(notificationChannel);
                }
            }

            // On versions below 8.0 the channel id passed here is ignored by the system.
            var builder = new NotificationCompat.Builder(context, channelId);

            //Set the title text
            builder.SetContentTitle(contentTitle);

            //Set the content text
            builder.SetContentText(contentText);

            // Set the small Icon
            builder.SetSmallIcon(iconResId);

            return builder;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// A null suffix falls back to the shared default, so all such callers share one channel.
        /// </summary>
        private static string GetChannelId(Context context, string suffix = null)
        {
            return string.Format("{0}.{1}", context.PackageName, suffix ?? NOTIFICATION_CHANNEL_ID_SUFFIX);
        }

        private static string GetDefaultChannelName(Context context)
        {
            return context.GetString(Resource.String.app_name);
        }

        #endregion // Private Methods
    }
}
