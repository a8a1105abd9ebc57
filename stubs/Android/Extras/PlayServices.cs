// Stand-in for Google Play services' SMS retriever (Xamarin.GooglePlayServices.Auth.Api.Phone, .Base, .Tasks): once
// the app starts the retriever, the next SMS the device receives (the device's `sms TEXT`) is broadcast with the
// SMS_RETRIEVED action to the app's receivers declared for it ([BroadcastReceiver] + [IntentFilter]).
using System;
using System.Linq;
using Android.Content;

namespace Android.Gms.Common.Apis
{
    public partial class CommonStatusCodes : Java.Lang.Object
    {
        public const int Success = 0;
        public const int Timeout = 15;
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
        public bool IsComplete => true;
        public bool IsSuccessful => true;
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
        /// receivers for SMS_RETRIEVED (the retriever then stops); returns how many receivers got it.</summary>
        public static int Deliver(Context context, string message)
        {
            if (!Started)
            {
                return 0;
            }
            Started = false;
            var intent = new Intent(SmsRetrievedAction);
            intent.PutExtra(ExtraStatus, new Android.Gms.Common.Apis.Statuses(Android.Gms.Common.Apis.CommonStatusCodes.Success));
            intent.PutExtra(ExtraSmsMessage, message);
            return Android.Host.Broadcasts.SendToDeclaredReceivers(context, intent);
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

namespace Android.Host
{
    /// <summary>Broadcasts to the receivers the app declares in its manifest ([IntentFilter] on a BroadcastReceiver).</summary>
    public static class Broadcasts
    {
        public static int SendToDeclaredReceivers(Context context, Intent intent)
        {
            var receivers = AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(type => typeof(BroadcastReceiver).IsAssignableFrom(type) && !type.IsAbstract && Handles(type, intent.Action))
                .ToList();
            foreach (var type in receivers)
            {
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(context, intent);
            }
            return receivers.Count;
        }

        // the [IntentFilter(new[] { actions })] of the type, read as declared
        internal static bool Handles(Type type, string action)
            => type.GetCustomAttributesData()
                .Where(a => a.AttributeType.Name == "IntentFilterAttribute" && a.ConstructorArguments.Count > 0)
                .SelectMany(a => (System.Collections.Generic.IEnumerable<System.Reflection.CustomAttributeTypedArgument>)a.ConstructorArguments[0].Value)
                .Any(argument => (string)argument.Value == action);
    }
}
