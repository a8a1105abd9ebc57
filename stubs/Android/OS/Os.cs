// Stand-in for Mono.Android (Android.OS): Bundle, Build, CountDownTimer, Environment and the parcel/binder markers.
using System;
using System.Collections.Generic;

namespace Android.OS
{
    public partial interface IParcelable { }

    public partial interface IBinder { }

    /// <summary>A window token (what <c>View.WindowToken</c> returns while a view is on screen).</summary>
    public partial class Binder : Java.Lang.Object, IBinder { }

    public sealed partial class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }

        public Java.Lang.Object Get(string key)
        {
            if (!values.TryGetValue(key, out var value))
                return null;
            // Values of any other type, such as the array that PutStringArray stores, give null in
            // this stub, unlike Android, whose get returns whatever value was stored.
            return value switch
            {
                Java.Lang.Object javaObject => javaObject,
                string text => text,
                int number => number,
                long number => number,
                _ => null,
            };
        }

        internal object GetRaw(string key) => values.TryGetValue(key, out var value) ? value : null;

        public void PutString(string key, string value) => values[key] = value;
        public string GetString(string key) => values.TryGetValue(key, out var value) ? value as string ?? (value as Java.Lang.String)?.ToString() : null;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public Java.Lang.Object GetParcelable(string key) => GetRaw(key) as Java.Lang.Object;
    }

    public enum BuildVersionCodes
    {
        O = 26,
        P = 28,
        Tiramisu = 33,
    }

    public partial class Build : Java.Lang.Object
    {
        /// <summary>
        /// These names are fixed in this stub, unlike Android, which reports those of the device
        /// the app runs on.
        /// </summary>
        public static string Device => "pririfen_device";
        public static string Model => "PririFen Device";
        public static string Serial => "unknown";

        public partial class VERSION : Java.Lang.Object
        {
            /// <summary>
            /// This is always Tiramisu (33) in this stub, unlike Android, which reports the API
            /// level of the running system.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
        }
    }

    /// <summary>Ticks every interval on the UI thread until the time is up, then finishes.</summary>
    public abstract partial class CountDownTimer : Java.Lang.Object
    {
        readonly long millisInFuture;
        readonly long countDownInterval;
        long stopAt;
        Action step;

        public CountDownTimer(long millisInFuture, long countDownInterval)
        {
            this.millisInFuture = millisInFuture;
            this.countDownInterval = countDownInterval;
        }

        public abstract void OnFinish();
        public abstract void OnTick(long millisUntilFinished);

        public void Cancel()
        {
            if (step != null)
                Looper.MainLooper.Remove(step);
            step = null;
        }

        public CountDownTimer Start()
        {
            Cancel();
            var looper = Looper.MainLooper;
            stopAt = looper.Now + millisInFuture;
            Action current = null;
            current = () =>
            {
                if (step != current)
                    return;
                var left = stopAt - looper.Now;
                if (left <= 0)
                {
                    step = null;
                    OnFinish();
                    return;
                }
                OnTick(left);
                if (step == current)
                    looper.Post(current, Math.Min(countDownInterval, left));
            };
            step = current;
            looper.Post(current);
            return this;
        }
    }

    public partial class Environment : Java.Lang.Object
    {
        public static string DirectoryPictures => "Pictures";
    }
}
