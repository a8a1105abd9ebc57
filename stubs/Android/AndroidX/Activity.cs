// Stand-in for AndroidX.Activity (ComponentActivity, OnBackPressedDispatcher, OnBackPressedCallback),
// AndroidX.Lifecycle (ILifecycleOwner) and AndroidX.AppCompat.App.AppCompatActivity: the back key goes to the enabled
// callbacks, newest first, whose owner is started; with none, the activity's default (pop fragments, else finish).
using System;
using System.Collections.Generic;

namespace AndroidX.Lifecycle
{
    public partial interface ILifecycleOwner { }
}

namespace AndroidX.Activity
{
    public partial class ComponentActivity : Android.App.Activity, AndroidX.Lifecycle.ILifecycleOwner
    {
        OnBackPressedDispatcher dispatcher;

        public ComponentActivity() { }

        public OnBackPressedDispatcher OnBackPressedDispatcher => dispatcher ??= new OnBackPressedDispatcher(DefaultBackPressed);

        /// <summary>
        /// The fallback here finishes the activity, while on Android 12 and later the platform's
        /// default moves a root launcher activity's task to the back instead.
        /// </summary>
        public override void OnBackPressed() => OnBackPressedDispatcher.OnBackPressed();

        /// <summary>What the back key does when no callback takes it.</summary>
        internal virtual void DefaultBackPressed() => Finish();
    }

    public sealed partial class OnBackPressedDispatcher : Java.Lang.Object
    {
        readonly List<(AndroidX.Lifecycle.ILifecycleOwner Owner, OnBackPressedCallback Callback)> callbacks = new List<(AndroidX.Lifecycle.ILifecycleOwner, OnBackPressedCallback)>();
        readonly Action fallback;

        public OnBackPressedDispatcher(Action fallbackOnBackPressed) { fallback = fallbackOnBackPressed; }

        public void AddCallback(AndroidX.Lifecycle.ILifecycleOwner owner, OnBackPressedCallback onBackPressedCallback)
        {
            callbacks.Add((owner, onBackPressedCallback));
        }

        static bool Active(AndroidX.Lifecycle.ILifecycleOwner owner) => owner switch
        {
            null => true,
            Android.App.Activity activity => activity.IsStarted,
            AndroidX.Fragment.App.Fragment fragment => fragment.IsStartedInternal,
            _ => true,
        };

        public void OnBackPressed()
        {
            callbacks.RemoveAll(entry => entry.Owner is Android.App.Activity { IsDestroyed: true } || entry.Owner is AndroidX.Fragment.App.Fragment { IsDestroyedInternal: true });
            for (var i = callbacks.Count - 1; i >= 0; i--)
            {
                var (owner, callback) = callbacks[i];
                if (callback.Enabled && Active(owner))
                {
                    callback.HandleOnBackPressed();
                    return;
                }
            }
            fallback?.Invoke();
        }
    }

    public abstract partial class OnBackPressedCallback : Java.Lang.Object
    {
        public OnBackPressedCallback(bool enabled) { Enabled = enabled; }

        public bool Enabled { get; set; }

        public abstract void HandleOnBackPressed();
    }
}

namespace AndroidX.AppCompat.App
{
    public partial class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
    {
        public AppCompatActivity() { }
    }
}
