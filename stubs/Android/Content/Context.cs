// Stand-in for Mono.Android (Android.Content.Context, ContextWrapper, BroadcastReceiver, IntentFilter, ContentResolver):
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
        public const string WindowService = "window";
        public const string ClipboardService = "clipboard";
        public const string LayoutInflaterService = "layout_inflater";

        // System services by name, made on first use (the classes live in this assembly; some come from the other half).
        static readonly Dictionary<string, string> serviceClasses = new Dictionary<string, string>
        {
            [InputMethodService] = "Android.Views.InputMethods.InputMethodManager",
            [NotificationService] = "Android.App.NotificationManager",
        };

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.App;
        public virtual Android.Content.Res.Resources.Theme Theme => Resources.AppTheme;
        public virtual string PackageName => "pt.velrolin.mobile.android.pririfen";
        public virtual ContentResolver ContentResolver => ContentResolver.Instance;
        public virtual Context ApplicationContext => AppHost.Application;
        public virtual Android.Content.PM.PackageManager PackageManager => Android.Content.PM.PackageManager.Instance;
        public virtual Java.IO.File FilesDir => Folder("files");
        public virtual Java.IO.File CacheDir => Folder("cache");

        static Java.IO.File Folder(string name)
        {
            var path = Path.Combine(DeviceData.Folder, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(DeviceData.Folder, "external", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id);

        public Android.Graphics.Color GetColor(int id) => Resources.GetColor(id);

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

        public Android.Content.PM.Permission CheckSelfPermission(string permission) =>
            AppHost.permissions.Contains(permission) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied;

        /// <summary>An app activity class starts; any other intent is recorded for the device (share, mail, browser...).</summary>
        public virtual void StartActivity(Intent intent) => Android.App.Activity.Launch(this, intent, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>Delivers the intent to the receivers whose filter has its action (manifest [IntentFilter] and registered).</summary>
        public virtual void SendBroadcast(Intent intent)
        {
            var targets = AppHost.receivers.Where(r => r.Filter.HasAction(intent.Action)).Select(r => r.Receiver).ToList();
            foreach (var type in AppHost.AppAssembly.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
            {
                if (type.GetCustomAttributes<IntentFilterAttribute>().Any(filter => filter.Actions.Contains(intent.Action)))
                    targets.Add((BroadcastReceiver)Activator.CreateInstance(type));
            }
            foreach (var receiver in targets)
                receiver.OnReceive(this, intent);
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            AppHost.receivers.Add((receiver, filter));
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => AppHost.receivers.RemoveAll(r => r.Receiver == receiver);
    }

    public partial class ContextWrapper
    {
        public ContextWrapper() { }
    }

    public abstract partial class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public partial class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();

        public IntentFilter() { }
        public IntentFilter(string action) { actions.Add(action); }

        public void AddAction(string action) => actions.Add(action);
        public bool HasAction(string action) => actions.Contains(action);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed partial class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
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
