// Stand-in for Mono.Android (Android.App.Activity, Application, Service, ActivityAttribute, ServiceAttribute, Result):
// activities run their lifecycle on the UI thread as the phone starts, covers and finishes them; intents to app
// activity classes start them, any other intent is recorded for the device.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed partial class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public partial class Application : ContextWrapper
    {
        public Application() { }
    }

    public abstract partial class Service : ContextWrapper
    {
        protected Service() { }
    }

    public partial class Activity : ContextWrapper
    {
        enum State { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

        State state;
        bool everResumed;
        Window window;
        Activity caller;
        int callerRequestCode = -1;

        public Activity() { }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => state == State.Destroyed;
        internal bool IsStarted => state == State.Started || state == State.Resumed || state == State.Paused;
        public Window Window => window ??= new Window(this, () => everResumed && state != State.Destroyed);
        public View CurrentFocus => Window.CurrentFocus;
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        // ----- lifecycle (the app overrides these and calls the base)

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults) { }

        /// <summary>The back key: finishes the activity.</summary>
        public virtual void OnBackPressed() => Finish();

        internal void PerformCreate(Bundle savedInstanceState)
        {
            OnCreate(savedInstanceState);
            state = State.Created;
        }

        internal void PerformStart()
        {
            if (state == State.Stopped)
                OnRestart();
            OnStart();
            state = State.Started;
        }

        internal void PerformResume()
        {
            OnResume();
            state = State.Resumed;
            OnPostResume();
            if (!everResumed)
            {
                everResumed = true;
                Window.DecorView.OnLayoutChanged();
            }
        }

        internal void PerformPause()
        {
            if (state != State.Resumed)
                return;
            OnPause();
            state = State.Paused;
        }

        internal void PerformStop()
        {
            if (!IsStarted)
                return;
            PerformPause();
            OnStop();
            state = State.Stopped;
        }

        /// <summary>Takes the activity through the rest of its lifecycle to destroyed.</summary>
        internal void Destroy()
        {
            if (state == State.Destroyed)
                return;
            PerformStop();
            OnDestroy();
            state = State.Destroyed;
            AppHost.dialogs.RemoveAll(dialog => dialog.Context == this);
        }

        // ----- content

        public void SetContentView(int layoutResID) => Window.SetContentView(LayoutInflater.Inflate(layoutResID, Window.ContentParent, false));

        public View FindViewById(int id) => Window.FindViewById(id);

        /// <summary>Runs the action now when on the UI thread, else posts it there.</summary>
        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Post(action);
        }

        // ----- starting and finishing

        public void StartActivityForResult(Intent intent, int requestCode) => Launch(this, intent, requestCode);

        internal void DispatchActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

        /// <summary>Starts an activity of the app (after the current UI work, as on the phone) or records an outside intent.</summary>
        internal static void Launch(Context from, Intent intent, int requestCode)
        {
            var type = intent.Component?.Type;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                // Unlike Android, which throws ActivityNotFoundException when no installed
                // activity handles an intent, this stub records every intent that doesn't name an
                // app activity class and returns without error.
                AppHost.intents.Add(new RecordedIntent(intent, from as Activity, requestCode));
                return;
            }
            Looper.MainLooper.Post(() => Start(from as Activity, type, intent, requestCode));
        }

        static void Start(Activity from, Type type, Intent intent, int requestCode)
        {
            var previous = AppHost.CurrentActivity;
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
            {
                foreach (var old in AppHost.activities.ToList())
                {
                    old.IsFinishing = true;
                    old.PerformPause();
                }
            }
            else
            {
                previous?.PerformPause();
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            if (requestCode >= 0)
            {
                activity.caller = from;
                activity.callerRequestCode = requestCode;
            }
            AppHost.activities.Add(activity);
            // This stub always passes a null bundle, so no saved state is ever restored; Android
            // passes the saved Bundle when it recreates an activity.
            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                activity.Remove();
                previous?.PerformResume();
                return;
            }
            activity.PerformStart();
            activity.PerformResume();
            foreach (var old in AppHost.activities.Where(a => a != activity).ToList())
            {
                var noHistory = old.GetType().GetCustomAttributes(typeof(ActivityAttribute), true).Cast<ActivityAttribute>().Any(a => a.NoHistory);
                if (old.IsFinishing || noHistory)
                    old.Remove();
                else
                    old.PerformStop();
            }
        }

        /// <summary>Finishes the activity: the one below comes back (and gets the result if it asked for one).</summary>
        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            if (state == State.Initialized)
                return;
            Looper.MainLooper.Post(() =>
            {
                if (!AppHost.activities.Contains(this))
                    return;
                var wasTop = AppHost.CurrentActivity == this;
                PerformPause();
                AppHost.activities.Remove(this);
                var below = AppHost.CurrentActivity;
                if (wasTop && below != null)
                {
                    if (caller == below && callerRequestCode >= 0)
                        below.OnActivityResult(callerRequestCode, Result.Canceled, null);
                    below.PerformStart();
                    below.PerformResume();
                }
                Destroy();
            });
        }

        void Remove()
        {
            AppHost.activities.Remove(this);
            Destroy();
        }

        // ----- permissions: the user grants whatever the app asks

        public void RequestPermissions(string[] permissions, int requestCode)
        {
            // This stub grants every requested permission without asking; Android shows the user a
            // prompt, and the result can include denials.
            Looper.MainLooper.Post(() =>
            {
                foreach (var permission in permissions)
                    AppHost.permissions.Add(permission);
                OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray());
            });
        }
    }
}
