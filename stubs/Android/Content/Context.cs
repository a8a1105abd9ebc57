// Stand-in for Mono.Android (Android.Content.Context, ContextWrapper, BroadcastReceiver, ContentResolver):
// every context reads the app's resources and starts activities/broadcasts through the host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Host;

namespace Android.Content
{
    public partial class Context
    {
        public const string InputMethodService = "input_method";
        public const string NotificationService = "notification";
        public const string LayoutInflaterService = "layout_inflater";

        // System services by name, made on first use (the classes live in this assembly; some come from the other half).
        static readonly Dictionary<string, string> serviceClasses = new Dictionary<string, string>
        {
            [InputMethodService] = "Android.Views.InputMethods.InputMethodManager",
            [NotificationService] = "Android.App.NotificationManager",
        };

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.App;
        public virtual Android.Content.Res.Resources.Theme Theme => Resources.AppTheme;
        /// <summary>
        /// This stub returns a fixed name; Android returns the package declared in the app's
        /// manifest.
        /// </summary>
        public virtual string PackageName => "pt.velrolin.mobile.android.pririfen";
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;

        public Java.IO.File GetExternalFilesDir(string type)
        {
            // This stub always returns a folder under the host's device data and creates it;
            // Android can return null when shared storage isn't available.
            var path = Path.Combine(DeviceData.Folder, "external", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public Java.Lang.Object GetSystemService(string name)
        {
            if (name == LayoutInflaterService)
                return Android.Views.LayoutInflater.From(this);
            if (AppHost.systemServices.TryGetValue(name, out var service))
                return service;
            if (!serviceClasses.TryGetValue(name, out var className))
                return null;
            var type = typeof(Context).Assembly.GetType(className);
            if (type == null)
                return null;
            service = (Java.Lang.Object)Activator.CreateInstance(type, true);
            AppHost.systemServices[name] = service;
            return service;
        }

        /// <summary>
        /// In this stub only permissions passed to RequestPermissions count as granted; Android
        /// also grants normal manifest permissions at install time.
        /// </summary>
        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            AppHost.permissions.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        /// <summary>An app activity class starts; any other intent is recorded for the device (share, mail, browser...).</summary>
        public virtual void StartActivity(Intent intent) => Android.App.Activity.Launch(this, intent, -1);

        /// <summary>Delivers the intent to the app's receivers whose [IntentFilter] has its action.</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            var targets = new List<BroadcastReceiver>();
            foreach (var type in AppHost.AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
            {
                if (type.GetCustomAttributes<IntentFilterAttribute>().Any(filter => filter.Actions.Contains(intent.Action)))
                    targets.Add((BroadcastReceiver)Activator.CreateInstance(type));
            }
            // In this stub receivers run at once on the calling thread, before SendBroadcast
            // returns; Android delivers broadcasts asynchronously.
            foreach (var receiver in targets)
                receiver.OnReceive(this, intent);
        }
    }

    public partial class ContextWrapper
    {
        public ContextWrapper() { }
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class BroadcastReceiverAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
    }

    /// <summary>Answers queries on a content authority (e.g. the contacts the contact picker returns).</summary>
    public abstract partial class ContentProvider : Java.Lang.Object
    {
        public abstract Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder);
    }

    public partial class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Instance = new ContentResolver();
        static readonly Dictionary<string, ContentProvider> providers = new Dictionary<string, ContentProvider>();

        /// <summary>Host side: the provider that answers content://authority/... queries.</summary>
        public static void RegisterProvider(string authority, ContentProvider provider) => providers[authority] = provider;

        public Android.Database.ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
        {
            var authority = new System.Uri(uri.ToString()).Authority;
            return providers.TryGetValue(authority, out var provider) ? provider.Query(uri, projection, selection, selectionArgs, sortOrder) : null;
        }
    }
}
