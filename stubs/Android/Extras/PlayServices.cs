// Stand-in for Google Play services' SMS retriever (Xamarin.GooglePlayServices.Auth.Api.Phone, .Base, .Tasks): once
// the app starts the retriever, the next SMS the device receives (the device's `sms TEXT`) is broadcast with the
// SMS_RETRIEVED action to the app's receivers declared for it ([BroadcastReceiver] + [IntentFilter]).
using Android.Content;

namespace Android.Gms.Common.Apis
{
    public partial class CommonStatusCodes : Java.Lang.Object
    {
        public const int Success = 0;
    }

    public sealed partial class Statuses : Java.Lang.Object, Android.OS.IParcelable
    {
        public Statuses(int statusCode)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    public partial class GoogleApiClient : Java.Lang.Object { }
}

namespace Android.Gms.Tasks
{
    /// <summary>The result of a Play services call; the calls here complete at once.</summary>
    public abstract partial class Task : Java.Lang.Object
    {
    }

    internal sealed class CompletedTask : Task { }
}

namespace Android.Gms.Auth.Api.Phone
{
    public partial class SmsRetriever : Java.Lang.Object
    {
        public const string SmsRetrievedAction = "com.google.android.gms.auth.api.phone.SMS_RETRIEVED";
        public const string ExtraSmsMessage = "com.google.android.gms.auth.api.phone.EXTRA_SMS_MESSAGE";
        public const string ExtraStatus = "com.google.android.gms.auth.api.phone.EXTRA_STATUS";

        internal static bool Started { get; set; }

        public static SmsRetrieverClient GetClient(Context context) => new Client();

        /// <summary>Device hook: an SMS arrives. If the app started the retriever, it is broadcast to the app's
        /// receivers for SMS_RETRIEVED and the retriever stops; false when the app was not waiting for one.</summary>
        public static bool Deliver(Context context, string message)
        {
            if (!Started)
            {
                return false;
            }
            Started = false;
            var intent = new Intent(SmsRetrievedAction);
            intent.PutExtra(ExtraStatus, new Android.Gms.Common.Apis.Statuses(Android.Gms.Common.Apis.CommonStatusCodes.Success));
            intent.PutExtra(ExtraSmsMessage, message);
            context.SendBroadcast(intent);
            return true;
        }

        private sealed class Client : SmsRetrieverClient
        {
            public override Android.Gms.Tasks.Task StartSmsRetriever()
            {
                Started = true;
                return new Android.Gms.Tasks.CompletedTask();
            }
        }
    }

    public abstract partial class SmsRetrieverClient : Java.Lang.Object
    {
        public abstract Android.Gms.Tasks.Task StartSmsRetriever();
    }
}
