// Part of the Android host stand-in: what the phone (stubs/Device) uses to start the app and look at its screen. Holds the
// app assembly and its resources, the activity stack, the dialogs on screen, the intents the app sent, the
// granted permissions, and runs the UI thread until it is idle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.Host
{
    /// <summary>An intent the app sent that no app activity handles (share, mail, browser, contact picker...).</summary>
    public sealed class RecordedIntent
    {
        internal RecordedIntent(Intent intent, Activity from, int requestCode)
        {
            Intent = intent;
            From = from;
            RequestCode = requestCode;
        }

        public Intent Intent { get; }
        /// <summary>The activity that sent it (null when sent from another context).</summary>
        public Activity From { get; }
        /// <summary>The request code of StartActivityForResult, -1 for StartActivity.</summary>
        public int RequestCode { get; }
    }

    public static class AppHost
    {
        static Assembly appAssembly;
        static AppResources resources;
        static Application application;

        internal static readonly List<Activity> activities = new List<Activity>();
        internal static readonly List<Dialog> dialogs = new List<Dialog>();
        internal static readonly List<RecordedIntent> intents = new List<RecordedIntent>();
        internal static readonly HashSet<string> permissions = new HashSet<string>();
        internal static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();

        /// <summary>
        /// The app's assembly (the one marked [assembly: ResourceDesigner(..., IsApplication = true)]). Found among the loaded
        /// assemblies and their references when not set.
        /// </summary>
        public static Assembly AppAssembly
        {
            get => appAssembly ??= FindAppAssembly();
            set
            {
                appAssembly = value;
                resources = null;
            }
        }

        static ResourceDesignerAttribute Designer(Assembly assembly) =>
            assembly.GetCustomAttributes<ResourceDesignerAttribute>().FirstOrDefault(a => a.IsApplication);

        static Assembly FindAppAssembly()
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies();
            var found = loaded.FirstOrDefault(a => !a.IsDynamic && Designer(a) != null);
            if (found != null)
                return found;
            foreach (var assembly in loaded.Where(a => !a.IsDynamic))
            {
                foreach (var reference in assembly.GetReferencedAssemblies())
                {
                    if (reference.Name.StartsWith("System") || reference.Name.StartsWith("Microsoft"))
                        continue;
                    try
                    {
                        var candidate = Assembly.Load(reference);
                        if (Designer(candidate) != null)
                            return candidate;
                    }
                    catch (Exception)
                    {
                        // not loadable here: not the app
                    }
                }
            }
            throw new InvalidOperationException("No app assembly with [assembly: Android.Runtime.ResourceDesigner(..., IsApplication = true)] is loaded; set AppHost.AppAssembly.");
        }

        /// <summary>The app's resources (ids, values, layouts).</summary>
        public static AppResources Resources
        {
            get
            {
                if (resources == null)
                {
                    var assembly = AppAssembly;
                    resources = new AppResources(assembly, assembly.GetType(Designer(assembly).FullName, true));
                }
                return resources;
            }
        }

        /// <summary>The app's Application object (the context of services and receivers).</summary>
        public static Application Application => application ??= new Application();

        /// <summary>The UI thread.</summary>
        public static Looper Looper => Looper.MainLooper;

        /// <summary>The activity on screen (null when the app has closed).</summary>
        public static Activity CurrentActivity => activities.LastOrDefault();

        /// <summary>The dialogs on screen, the top one last.</summary>
        public static IReadOnlyList<Dialog> Dialogs => dialogs.ToList();

        /// <summary>The intents the app sent outside itself, oldest first.</summary>
        public static IReadOnlyList<RecordedIntent> Intents => intents.ToList();

        /// <summary>The activity class marked [Activity(MainLauncher = true)] in the app.</summary>
        public static Type LauncherActivity => AppAssembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
            ?? throw new InvalidOperationException("The app has no [Activity(MainLauncher = true)].");

        /// <summary>Starts the app's launcher activity (as the home screen does) and waits until the UI is idle.</summary>
        public static void Launch(Intent intent = null)
        {
            intent ??= new Intent(Application, LauncherActivity);
            if (intent.Component == null)
                intent.SetClass(Application, LauncherActivity);
            intent.AddFlags(ActivityFlags.NewTask);
            Run(() => Activity.Launch(null, intent, -1));
        }

        /// <summary>Runs an action on the UI thread, then waits until the UI is idle (see <see cref="RunUntilIdle"/>).</summary>
        public static void Run(Action action)
        {
            if (Looper.IsCurrentThread)
            {
                action();
                return;
            }
            Looper.Post(action);
            RunUntilIdle();
        }

        /// <summary>Runs a function on the UI thread and gives its result (no wait for idle afterwards).</summary>
        public static T Read<T>(Func<T> function)
        {
            if (Looper.IsCurrentThread)
                return function();
            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Looper.Post(() =>
            {
                try { result = function(); }
                catch (Exception exception) { error = exception; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error != null)
                throw error;
            return result;
        }

        /// <summary>
        /// Waits until the UI thread is idle: nothing queued within <paramref name="horizon"/> (default 500 ms; longer delays,
        /// e.g. a countdown's next tick, do not count), no `async void` started on it still running, no background work.
        /// Throws <see cref="AppCrashException"/> when the UI thread had an uncaught exception; false on timeout (default 30 s).
        /// </summary>
        public static bool RunUntilIdle(TimeSpan? horizon = null, TimeSpan? timeout = null)
        {
            var idle = Looper.WaitUntilIdle(horizon ?? TimeSpan.FromMilliseconds(500), timeout ?? TimeSpan.FromSeconds(30));
            var crashes = Looper.TakeCrashes();
            if (crashes.Count > 0)
                throw new AppCrashException(crashes);
            return idle;
        }

        /// <summary>Skips the UI clock ahead (delayed posts and timers fall due sooner), then waits until idle.</summary>
        public static bool AdvanceTime(TimeSpan span)
        {
            Looper.AdvanceClock(span);
            return RunUntilIdle();
        }

        /// <summary>The back key: closes the top cancelable dialog, else goes to the current activity.</summary>
        public static void Back()
        {
            Run(() =>
            {
                var dialog = dialogs.LastOrDefault();
                if (dialog != null)
                    dialog.OnBackPressed();
                else
                    CurrentActivity?.OnBackPressed();
            });
        }

        /// <summary>A finger tap on a view: its touch listeners see down and up, then (unless they handled it) its click.
        /// False when the view is disabled or not on screen.</summary>
        public static bool Tap(View view)
        {
            var tapped = false;
            Run(() => tapped = view.SimulateTap());
            return tapped;
        }

        /// <summary>Answers a StartActivityForResult the app sent outside itself (e.g. the contact picker).</summary>
        public static void AnswerActivityResult(RecordedIntent request, Result resultCode, Intent data)
        {
            Run(() => request.From?.DispatchActivityResult(request.RequestCode, resultCode, data));
        }

        /// <summary>Forgets every activity, dialog, intent, permission and queued action: a fresh phone for the next run.</summary>
        public static void Reset()
        {
            Run(() =>
            {
                foreach (var activity in activities.ToList())
                    activity.Destroy();
                activities.Clear();
                dialogs.Clear();
                intents.Clear();
                permissions.Clear();
                systemServices.Clear();
            });
            Looper.Clear();
            Looper.TakeCrashes();
        }
    }

    /// <summary>The app crashed: exceptions its UI thread did not catch.</summary>
    public sealed class AppCrashException : AggregateException
    {
        public AppCrashException(IEnumerable<Exception> exceptions) : base("The app crashed on its UI thread.", exceptions) { }
    }
}
