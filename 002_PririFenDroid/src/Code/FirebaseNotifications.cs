/*
 * Handles Firebase Cloud Messaging on Android: it registers the device token, turns incoming
 * messages into system notifications, and relays SMS Retriever broadcasts to listeners. For each
 * message, OnMessageReceived builds a NotificationObject and calls Notify. Notify checks that the
 * message targets the logged-in client and loads any referenced order or reservation. It then
 * posts a notification whose tap reopens the splash screen with the original message, shows an
 * in-app dialog and raises the static ReceivedNotification event. Ids such as client, order and
 * reservation are read lazily from the message data and cached.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Views;
using Firebase.Messaging;
using PririFen.Droid.Code;
using RestaurantApp;
using RestaurantApp.Model;
using Unified.Droid.Utils;
using IxroVex;

namespace PririFen.Droid.Code
{
    public class FirebaseNotifications
    {

        /// <summary>
        /// Registers under the manager's saved UUID; when none is stored, API 26 and up use a fresh
        /// random GUID and older versions use the hardware serial.
        /// </summary>
        public static void RegisterDevice(string fcmToken)
        {
            IxroVexManager manager = DroidManager.GetInstance();

            string savedUuid = manager.GetUUID();
            if (string.IsNullOrWhiteSpace(savedUuid))
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    savedUuid = Guid.NewGuid().ToString();
                }
                else
                {
                    savedUuid = Build.Serial;
                }
            }

            manager.RegisterDevice(Manager.PlatformEnum.Android, savedUuid, fcmToken, Build.Device, Build.Model, true);

        }

        [Service(Exported = true), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
        public class FirebaseMessagingService : Firebase.Messaging.FirebaseMessagingService
        {
            // Firebase calls this when a token is issued or replaced; the new token is registered
            // at once under the device UUID.
            public override void OnNewToken(string p0)
            {
                RegisterDevice(p0);
                base.OnNewToken(p0);
            }

            public override void OnMessageReceived(RemoteMessage message)
            {

                // Failures while building the object, or in Notify before its first await, are
                // logged here; failures later inside the async Notify do not come back to this
                // catch.
                try
                {
                    NotificationObject notificationObject = new NotificationObject(message);
                    notificationObject.Notify(Activity.CurrentActivity);

                }
                catch (Exception ex)
                {
                    LogUtils.LogError("OnMessageReceived Exception: " + ex.Message);
                }
            }
        }

    }

    public class NotificationObject
    {


        /// <summary>
        /// Channel id and user-visible channel name used when posting on API 26 and up.
        /// </summary>
        public const string NOTIFICATION_CHANNEL_ID = "60C15BE1-A8DE-457F-BBBE-05075C87E809";
        public const string NOTIFICATION_CHANNEL_NAME = "FCM Notifications";


        #region KEYS
        //"google.sent_time"
        private const string BundleKeySentTime = "google.sent_time";

        //"collapse_key"
        private const string BundleKeyCollapseKey = "collapse_key";

        //"notification"
        private const string BundleKeyNotification = "notification";

        //"title"
        private const string BundleKeyNotificationTitle = "title"; // notification title

        //body
        private const string BundleKeyNotificationBody = "body"; // notification body

        //e
        private const string BundleKeyNotificationE = "e";
        //sound
        private const string BundleKeyNotificationSound = "sound";
        //sound2
        private const string BundleKeyNotificationSound2 = "sound2";

        //"google.message_id"
        private const string BundleKeyMessageId = "google.message_id";

        //"clientId"
        private const string BundleKeyClientId = "clientId";

        //"order"
        private const string BundleKeyOrder = "order";

        //"reservation"
        private const string BundleKeyReservation = "reservation";

        // CancelReason
        private const string BundleKeyCancelReason = "CancelReason";

        //"gcm.notification.title"
        private const string BundleKeyGCMNotificationTitle = "gcm.notification.title";

        //"gcm.notification.body"
        private const string BundleKeyGCMNotificationBody = "gcm.notification.body";

        //"gcm.notification.e"
        private const string BundleKeyGCMNotificationE = "gcm.notification.e";
        //"gcm.notification.sound"
        private const string BundleKeyGCMNotificationSound = "gcm.notification.sound";
        //"gcm.notification.sound2"
        private const string BundleKeyGCMNotificationSound2 = "gcm.notification.sound2";

        //"from"
        private const string BundleKeyGCMNotificationFrom = "from";

        /// <summary>
        /// Intent extra key under which Notify stores the whole RemoteMessage for SplashActivity.
        /// </summary>
        public const string UniversalKey = "NotificationBundle";
        #endregion

        /// <summary>
        /// Raised on the UI thread with EventArgs.Empty after each notification is posted.
        /// </summary>
        public static EventHandler ReceivedNotification;

        public static NotificationObject PendingNotification { get; set; }


        private RemoteMessage Bundle { get; set; }


        private int _notificationId { get; set; }
        public int NotificationInternalId
        {
            get
            {
                if (_notificationId == 0)
                {
                    _notificationId = 0;
                    
                        
                }
                return _notificationId;
            }
        }


        private string _collapseKey { get; set; }
        /// <summary>
        /// This and MessageId read from the message lazily and cache the value once it is
        /// non-blank; a blank value is read again on every call, and with no message (dictionary
        /// constructor) they stay null.
        /// </summary>
        public string CollapseKey
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_collapseKey) && Bundle != null)
                {
                    _collapseKey = Bundle.CollapseKey;
                }
                return _collapseKey;
            }
        }

        private string _messageId { get; set; }
        public string MessageId
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_messageId) && Bundle != null)
                {
                    _messageId = Bundle.MessageId;
                }
                return _messageId;
            }
        }

        private long _clientId { get; set; }
        /// <summary>
        /// Parsed from the "clientId" data entry while the cache is 0; for example, "42" gives 42.
        /// A missing entry or no message gives 0, which Notify treats as not aimed at any user, and
        /// a non-numeric entry makes Convert.ToInt64 throw.
        /// </summary>
        public long ClientId
        {
            get
            {
                if (_clientId == 0 && Bundle != null && Bundle.Data.TryGetValue(BundleKeyClientId, out string result))
                {
                    _clientId = Convert.ToInt64(result);
                }
                return _clientId;
            }
        }

        private long _orderId { get; set; }
        /// <summary>
        /// Same lazy parse as ClientId, from the "order" entry; a positive id makes Notify load the
        /// matching transaction into Order.
        /// </summary>
        public long OrderId
        {
            get
            {
                if (_orderId == 0 && Bundle != null && Bundle.Data.TryGetValue(BundleKeyOrder, out string result))
                {
                    _orderId = Convert.ToInt64(result);
                }
                return _orderId;
            }
        }

        private Transaction _transaction { get; set; }
        /// <summary>
        /// This and Reservation stay null unless Notify loads them during user verification for a
        /// positive id.
        /// </summary>
        public Transaction Order
        {
            get
            {
                return _transaction;
            }
        }

        private long _reservationId { get; set; }
        /// <summary>
        /// Same lazy parse as ClientId, from the "reservation" entry.
        /// </summary>
        public long ReservationId
        {
            get
            {
                if (_reservationId == 0 && Bundle != null && Bundle.Data.TryGetValue(BundleKeyReservation, out string reservationId))
                {
                    _reservationId = Convert.ToInt64(reservationId);
                }
                return _reservationId;
            }
        }

        private Reservation _reservation { get; set; }
        public Reservation Reservation
        {
            get
            {
                return _reservation;
            }
        }

        private string _cancelReason { get; set; }
        /// <summary>
        /// Read from the "CancelReason" data entry; a missing entry leaves it null, and it is
        /// looked up again on the next call.
        /// </summary>
        public string CancelReason
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_cancelReason) && Bundle != null)
                {
                    Bundle.Data.TryGetValue(BundleKeyCancelReason, out string cancelReason);
                    _cancelReason = cancelReason;
                }
                return _cancelReason;
            }
        }


        /// <summary>
        /// Set only by the dictionary constructor, and only when the "DESAFIO" entry parses as a
        /// long.
        /// </summary>
        public long? ChallengeID { get; private set; }



        public string NotificationTitle { get; private set; }
        public string NotificationBody { get; private set; }


        /// <summary>
        /// Logs the message dump, then copies the title and body from the notification payload; a
        /// data-only message has no payload, so GetNotification returns null and this constructor
        /// throws, which OnMessageReceived logs.
        /// </summary>
        public NotificationObject(RemoteMessage bundle)
        {

            Bundle = bundle;

            LogUtils.LogDebug(UnravelBundle());

            RemoteMessage.Notification notification = Bundle.GetNotification();

            NotificationTitle = notification.Title;
            NotificationBody = notification.Body;
        }

        /// <summary>
        /// Builds from a plain key/value map, taking the title from "title" and the body from
        /// "message". When both are blank it stops early, leaving title, body and ChallengeID
        /// unset. With no RemoteMessage, the lazy ids stay 0 or null.
        /// </summary>
        public NotificationObject(System.Collections.Generic.Dictionary<string, string> dictionary)
        {
            string notificationTitle = null;
            string notificationBody = null;
            dictionary.TryGetValue(BundleKeyNotificationTitle, out notificationTitle);
            dictionary.TryGetValue("message", out notificationBody);

            if (string.IsNullOrWhiteSpace(notificationTitle) && string.IsNullOrWhiteSpace(notificationBody))
            {
                return;
            }
            NotificationTitle = notificationTitle;
            NotificationBody = notificationBody;

            string challengeIDStr = null;
            long challengeID = 0;
            // "17" gives ChallengeID 17, while a non-numeric value such as "abc" fails TryParse
            // and leaves it null.
            if (dictionary.TryGetValue("DESAFIO", out challengeIDStr) && long.TryParse(challengeIDStr, out challengeID))
            {
                ChallengeID = challengeID;
            }
        }


        public string UnravelBundle()
        {
            return UnravelBundle(Bundle, "\t");
        }

        /// <summary>
        /// Returns "" for a null message. Otherwise the lines are sorted and wrapped in braces that
        /// use indent minus its first character; for example, "\t\t" gives braces indented by "\t",
        /// and "\t" gives no indent.
        /// </summary>
        public static string UnravelBundle(RemoteMessage bundle, string indent)
        {
            if (bundle == null)
            {
                return "";
            }

            var sb = new System.Collections.Generic.List<string>();

            string closeIndent = indent.Length > 1 ? indent.Remove(0, 1) : "";

            sb.Sort();

            sb.Insert(0, closeIndent + "{");
            sb.Add(closeIndent + "}");
            return string.Join("\n", sb);
        }

        /// <summary>
        /// Shows the title and body as an in-app dialog on the current activity; when an order was
        /// loaded, the positive button shows the localized order label, " # " and its short id.
        /// Errors are logged and not rethrown.
        /// </summary>
        private void ShowNotification(NotificationObject notificationObject)
        {
            try
            {
                string notificationPositiveButtonText = null;

                if (notificationObject.Order != null)
                {
                    notificationPositiveButtonText = Activity.CurrentActivity.GetString(Resource.String.order) + " # " + notificationObject.Order.ShortTransactionId;
                }

                AlertDialogMessage alert = new AlertDialogMessage(Activity.CurrentActivity, notificationObject.NotificationTitle, notificationObject.NotificationBody, null, notificationPositiveButtonText);

                alert.Show();
            }
            catch (Exception ex)
            {
                LogUtils.LogException(ex);
            }

        }

        /// <summary>
        /// Delegates to the instance Notify, which runs with its verifyUserId default of true.
        /// </summary>
        public static void Notify(Activity activity, NotificationObject notificationObject, bool verifyUserId = true)
        {
            notificationObject.Notify(activity);
        }

        /// <summary>
        /// As an async void method, it hands control back to the caller at the first await, and the
        /// caller never sees exceptions thrown after that point.
        /// </summary>
        public async void Notify(Activity activity, bool verifyUserId = true)
        {
            await System.Threading.Tasks.Task.Delay(10);

            // Verify if the current logged user is the same the notification is targeting
            try
            {
                // User checks apply only when verification is on and the message names a client;
                // without a logged-in user, or with a different ClientID, the method returns
                // without posting anything.
                if (verifyUserId && ClientId != 0)
                {

                    // Gives DroidManager the activity as its context before DroidManager.Instance
                    // is used, when no context was set yet.
                    if (DroidManager.Context == null)
                    {
                        DroidManager.Context = activity;
                    }

                    if (!DroidManager.Instance.UserLogged || (DroidManager.Instance.GetUserProfile().ClientID != ClientId))
                    {
                        return;
                    }

                    try
                    {
                        // Order and reservation are loaded only here, so with verification off or
                        // no client id, Order and Reservation stay null.
                        if (OrderId > 0)
                        {
                            _transaction = DroidManager.Instance.GetTransactionsHistory(OrderId).FirstOrDefault();
                        }

                        if (ReservationId > 0)
                        {
                            _reservation = DroidManager.Instance.GetReservations(ReservationId).FirstOrDefault();
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtils.LogException(ex);
                        // A failed lookup cancels the notification entirely.
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                LogUtils.LogException(ex);

                // When the failure happened under user verification, nothing is posted; otherwise
                // the notification still goes out.
                if (verifyUserId && ClientId != 0)
                {
                    return;
                }
            }

            // Tapping the notification starts SplashActivity in a new, cleared task and passes the
            // RemoteMessage under UniversalKey.
            var intent = new Intent(activity, typeof(PririFen.Droid.Code.Splash.Activities.SplashActivity));
            intent.PutExtra(UniversalKey, Bundle);
            intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);

            // OneShot lets the pending intent fire only once; Android 12 and up require Mutable or
            // Immutable to be stated explicitly.
            var pendingIntent = PendingIntent.GetActivity(activity, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Mutable);

            // Combines body and cancel reason: with both present the text is "Body\n\nReason",
            // with one present it is that one, and with neither it is empty.
            string notificationText = "";
            if (!string.IsNullOrWhiteSpace(NotificationBody) && !string.IsNullOrWhiteSpace(CancelReason))
            {
                notificationText = NotificationBody + "\n\n" + CancelReason;
            }
            else if (!string.IsNullOrWhiteSpace(NotificationBody) && string.IsNullOrWhiteSpace(CancelReason))
            {
                notificationText = NotificationBody;

            }
            else if (string.IsNullOrWhiteSpace(NotificationBody) && !string.IsNullOrWhiteSpace(CancelReason))
            {
                notificationText = CancelReason;
            }


#pragma warning disable CS0618 // Type or member is obsolete
            // On API 26 and up notifications must belong to a channel, so the builder takes
            // NOTIFICATION_CHANNEL_ID there; BigTextStyle lets the expanded view show the full
            // text.
            var notificationBuilder = (Build.VERSION.SdkInt >= BuildVersionCodes.O ? new Notification.Builder(activity, NOTIFICATION_CHANNEL_ID) : new Notification.Builder(activity))
                .SetContentIntent(pendingIntent).SetContentTitle(NotificationTitle).SetContentText(notificationText).SetStyle(new Notification.BigTextStyle().BigText(notificationText))
            .SetSmallIcon(Resource.Drawable.ic_notification).SetColor((int)DroidManager.Configuration.AppConfig.Color_1);
#pragma warning restore CS0618 // Type or member is obsolete

            var nm = activity.GetSystemService(Context.NotificationService) as NotificationManager;

            // Create notification channel
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // Created before each post; Android keeps an existing channel with the same id, so
                // the sound set here takes effect only when the channel is first created.
                var channel = new NotificationChannel(NOTIFICATION_CHANNEL_ID, NOTIFICATION_CHANNEL_NAME, NotificationImportance.Default);
                channel.SetSound(RingtoneManager.GetDefaultUri(RingtoneType.Notification), new AudioAttributes.Builder().SetContentType(AudioContentType.Sonification).SetUsage(AudioUsageKind.NotificationRingtone).Build());
                nm.CreateNotificationChannel(channel);
            }

            // Posting with an id that is already on screen replaces that notification.
            nm.Notify(NotificationInternalId, notificationBuilder.Build());

            // The same content is also shown as an in-app dialog on the current activity.
            ShowNotification(this);

            activity.RunOnUiThread(() =>
            {
                ReceivedNotification?.Invoke(this, EventArgs.Empty);
            });

        }
    }


    /// <summary>
    /// Receives the SMS Retriever broadcast; the permission restricts senders to holders of the
    /// Google Play services SEND permission.
    /// </summary>
    [BroadcastReceiver(Name = "pt.velrolin.mobile.android.h3.SMSBroadcastReceiver", Exported = true, Permission = "com.google.android.gms.auth.api.phone.permission.SEND"), IntentFilter(new[] { "com.google.android.gms.auth.api.phone.SMS_RETRIEVED" })]
    public class SMSBroadcastReceiver : BroadcastReceiver
    {
        // Static event: each subscriber stays attached until it unsubscribes, and it receives the
        // status code and the message text.
        public static event EventHandler<SMSMessage> SMSMessageReceived;

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {

                if (intent.Action != "com.google.android.gms.auth.api.phone.SMS_RETRIEVED")
                {
                    return;
                }

                Bundle extras = intent.Extras;
                if (extras == null)
                {
                    return;
                }

                // A missing status extra casts to null, so reading StatusCode throws and the catch
                // below drops the broadcast silently.
                var status = (Android.Gms.Common.Apis.Statuses)extras.Get("com.google.android.gms.auth.api.phone.EXTRA_STATUS");
                string message = extras.GetString("com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE");

                SMSMessageReceived?.Invoke(this, new SMSMessage
                {
                    StatusCode = status.StatusCode,
                    Message = message
                });
            }
            catch (Exception)
            {
                // ignored
            }
        }


        public class SMSMessage
        {
            //This value can be  CommonStatusCodes.Success,  CommonStatusCodes.Error,  CommonStatusCodes.Interrupted,  CommonStatusCodes.Timeout
            public int StatusCode { get; set; }
            public string Message { get; set; }
        }
    }
}
