// Stand-in of Android.App notifications, PendingIntent and DownloadManager for the Android host
// stand-in: a posted notification is recorded with Host.Show and the manager keeps the latest one
// of each id until cancelled; the download manager keeps the completed downloads it is told of.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.App
{
    public enum NotificationImportance { Default = 3 }

    /// <summary>What a notification shows (built by NotificationCompat.Builder).</summary>
    public class Notification : Java.Lang.Object
    {
        internal Notification() { }
        public string ChannelId { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public int SmallIcon { get; internal set; }
        public bool Ongoing { get; internal set; }
        public int ProgressMax { get; internal set; }
        public int Progress { get; internal set; }
        public bool ProgressIndeterminate { get; internal set; }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public bool ShouldVibrate { get; private set; }
        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
    }

    public class NotificationManager : Java.Lang.Object
    {
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly Dictionary<int, Notification> active = new Dictionary<int, Notification>();
        Application run;

        internal NotificationManager() { }

        public static NotificationManager FromContext(Context context) => (NotificationManager)context.GetSystemService(Context.NotificationService);

        /// <summary>The notifications posted and not cancelled, by id (the latest of each id).</summary>
        public IReadOnlyDictionary<int, Notification> Active { get { Sync(); return new Dictionary<int, Notification>(active); } }

        public void Notify(int id, Notification notification)
        {
            Sync();
            active[id] = notification;
            Host.Show(notification);
        }

        public void Cancel(int id) { Sync(); active.Remove(id); }

        public void CreateNotificationChannel(NotificationChannel channel) { Sync(); channels.TryAdd(channel.Id, channel); }

        public NotificationChannel GetNotificationChannel(string channelId) { Sync(); return channels.TryGetValue(channelId, out var c) ? c : null; }

        // The manager is one for the process; a new start of the app begins with none posted.
        void Sync()
        {
            if (run == Host.Application)
                return;
            run = Host.Application;
            channels.Clear();
            active.Clear();
        }
    }

    public enum PendingIntentFlags { UpdateCurrent = 134217728 }

    /// <summary>An intent to broadcast later, on another's behalf (a USB permission answer).</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Context context, Intent intent) { Context = context; Intent = intent; }

        internal Context Context { get; }
        internal Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);
    }

    public class DownloadManager : Java.Lang.Object
    {
        static DownloadManager instance;
        static Application run;
        readonly List<(long Id, string Title, string Description, string MimeType, string Path, long Length)> completed = new List<(long, string, string, string, string, long)>();

        DownloadManager() { }

        public static DownloadManager FromContext(Context context)
        {
            if (instance == null || run != Host.Application)
            {
                instance = new DownloadManager();
                run = Host.Application;
            }
            return instance;
        }

        /// <summary>The completed downloads added, oldest first.</summary>
        public IReadOnlyList<(long Id, string Title, string Description, string MimeType, string Path, long Length)> CompletedDownloads => completed.ToArray();

        public long AddCompletedDownload(string title, string description, bool isMediaScannerScannable, string mimeType, string path, long length, bool showNotification)
        {
            foreach (var (name, value) in new[] { ("title", title), ("description", description), ("path", path), ("mimeType", mimeType) })
                if (string.IsNullOrEmpty(value))
                    throw new Java.Lang.IllegalArgumentException(name + " can't be null");
            if (length < 0)
                throw new Java.Lang.IllegalArgumentException("invalid value for param: totalBytes");
            long id = completed.Count + 1;
            completed.Add((id, title, description, mimeType, path, length));
            return id;
        }
    }
}
