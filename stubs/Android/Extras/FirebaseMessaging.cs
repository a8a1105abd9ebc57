// Stand-in for Firebase Cloud Messaging (Xamarin.Firebase.Messaging): the app's FirebaseMessagingService gets the
// device's messaging token (OnNewToken) and the messages the device pushes (OnMessageReceived), as a RemoteMessage
// built from the FCM bundle keys ("gcm.notification.title", "google.message_id", data keys...).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Firebase.Messaging
{
    public partial class FirebaseMessagingService : Android.App.Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }

        private static FirebaseMessagingService appService;

        /// <summary>Device hook: the app's service ([IntentFilter] for MESSAGING_EVENT), created once per app process (a new
        /// device loads the app anew); null if the app has none.</summary>
        public static FirebaseMessagingService AppService
        {
            get
            {
                if (appService == null || appService.GetType().Assembly != Android.Host.AppHost.AppAssembly)
                {
                    var type = Android.Host.AppHost.AppAssembly.GetTypes().FirstOrDefault(t => typeof(FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract
                        && t.GetCustomAttributes<Android.Content.IntentFilterAttribute>().Any(filter => filter.Actions.Contains(MessagingEvent)));
                    appService = type == null ? null : (FirebaseMessagingService)Activator.CreateInstance(type);
                }
                return appService;
            }
        }
    }

    public sealed partial class RemoteMessage : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly Notification notification;

        /// <summary>Stands for RemoteMessage(Bundle): the keys and values of an FCM message as delivered.</summary>
        public RemoteMessage(IDictionary<string, string> bundle)
        {
            bundle.TryGetValue("google.message_id", out string messageId);
            bundle.TryGetValue("collapse_key", out string collapseKey);
            MessageId = messageId;
            CollapseKey = collapseKey;
            Data = bundle.Where(pair => !pair.Key.StartsWith("google.") && !pair.Key.StartsWith("gcm.") && pair.Key != "from" && pair.Key != "collapse_key")
                .ToDictionary(pair => pair.Key, pair => pair.Value);
            bundle.TryGetValue("gcm.notification.title", out string title);
            bundle.TryGetValue("gcm.notification.body", out string body);
            if (title != null || body != null)
            {
                notification = new Notification(title, body);
            }
        }

        public IDictionary<string, string> Data { get; }
        public string CollapseKey { get; }
        public string MessageId { get; }

        /// <summary>The notification part, null for a data-only message.</summary>
        public Notification GetNotification() => notification;

        public partial class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}
