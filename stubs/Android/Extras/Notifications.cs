// Stand-in for Android's notifications (Mono.Android: Android.App.Notification, NotificationChannel,
// NotificationManager, PendingIntent) and the bits of Android.Media they use. A posted notification goes to the
// device's shade (Android.Host.NotificationShade); tapping it there sends its content intent.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;

namespace Android.App
{
    public partial class Notification : Java.Lang.Object
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public PendingIntent ContentIntent { get; private set; }

        public partial class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { }

            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            /// <summary>
            /// The icon and the colour are dropped here, while Android keeps both on the
            /// notification it builds.
            /// </summary>
            public Builder SetSmallIcon(int icon) { return this; }
            public Builder SetColor(int argb) { return this; }

            /// <summary>A big text style shows its text in place of the content text.</summary>
            public Builder SetStyle(Style style)
            {
                // Here the big text overwrites Text, so a later SetContentText replaces it again;
                // on Android the style keeps its own text and the content text stays.
                if (style is BigTextStyle big && big.Text != null)
                {
                    notification.Text = big.Text;
                }
                return this;
            }

            public Notification Build() => notification;
        }

        public abstract partial class Style : Java.Lang.Object { }

        public partial class BigTextStyle : Style
        {
            public BigTextStyle() { }

            internal string Text { get; private set; }

            public BigTextStyle BigText(string cs)
            {
                Text = cs;
                return this;
            }
        }
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public sealed partial class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The name and importance are dropped here; only the id is kept, unlike Android, which
        /// keeps both on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }

        /// <summary>
        /// The sound and its attributes are ignored here, while Android plays that sound for the
        /// channel's notifications.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) { }
    }

    /// <summary>The system's notification service: every instance posts to the one device shade.</summary>
    public partial class NotificationManager : Java.Lang.Object
    {
        public void CreateNotificationChannel(NotificationChannel channel) => Android.Host.NotificationShade.Channels[channel.Id] = channel;

        public void Notify(int id, Notification notification) => Android.Host.NotificationShade.Post(id, notification);
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 33554432,
        OneShot = 1073741824
    }

    public sealed partial class PendingIntent : Java.Lang.Object
    {
        private readonly Context context;
        private bool canceled;

        private PendingIntent(Context context, Intent intent, PendingIntentFlags flags)
        {
            this.context = context;
            Intent = intent;
            Flags = flags;
        }

        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }

        /// <summary>
        /// The request code is ignored here, so each call gives a separate pending intent with its
        /// own one-shot state.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => new PendingIntent(context, intent, flags);

        /// <summary>Starts the activity of its intent; a one-shot pending intent can be sent once.</summary>
        public void Send()
        {
            if (canceled)
            {
                throw new CanceledException();
            }
            canceled = Flags.HasFlag(PendingIntentFlags.OneShot);
            context.StartActivity(Intent);
        }

        public partial class CanceledException : Exception
        {
            public CanceledException() : base("The pending intent was canceled") { }
        }
    }
}

namespace Android.Host
{
    /// <summary>The device's notification shade: what the app posted, newest last.</summary>
    public static class NotificationShade
    {
        public sealed class Entry
        {
            public int Id { get; internal set; }
            public Notification Notification { get; internal set; }
        }

        private static readonly List<Entry> entries = new List<Entry>();

        public static Dictionary<string, NotificationChannel> Channels { get; } = new Dictionary<string, NotificationChannel>();

        public static IReadOnlyList<Entry> Entries
        {
            get { lock (entries) { return entries.ToList(); } }
        }

        // a notification posted again with the same id replaces the old one
        internal static void Post(int id, Notification notification)
        {
            lock (entries)
            {
                entries.RemoveAll(e => e.Id == id);
                entries.Add(new Entry { Id = id, Notification = notification });
            }
        }

        public static void Clear()
        {
            lock (entries) { entries.Clear(); }
            Channels.Clear();
        }
    }

    /// <summary>The extras half's device state, for a fresh phone: the shade and a started SMS retriever.</summary>
    public static class ExtrasState
    {
        public static void Reset()
        {
            NotificationShade.Clear();
            Android.Gms.Auth.Api.Phone.SmsRetriever.Started = false;
        }
    }
}

namespace Android.Media
{
    public partial class RingtoneManager : Java.Lang.Object
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type)
            => Android.Net.Uri.Parse("content://settings/system/" + type.ToString().ToLowerInvariant() + "_sound");
    }

    [Flags]
    public enum RingtoneType
    {
        Notification = 2
    }

    public sealed partial class AudioAttributes : Java.Lang.Object
    {
        public partial class Builder : Java.Lang.Object
        {
            private readonly AudioAttributes attributes = new AudioAttributes();

            public Builder() { }
            /// <summary>
            /// Content type and usage are dropped, so the built attributes carry no settings,
            /// unlike Android's builder.
            /// </summary>
            public Builder SetContentType(AudioContentType contentType) { return this; }
            public Builder SetUsage(AudioUsageKind usage) { return this; }
            public AudioAttributes Build() => attributes;
        }
    }

    public enum AudioContentType
    {
        Sonification = 4
    }

    public enum AudioUsageKind
    {
        NotificationRingtone = 6
    }
}
