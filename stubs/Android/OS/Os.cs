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

        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool IsEmpty => values.Count == 0;
        public void Remove(string key) => values.Remove(key);

        public Java.Lang.Object Get(string key)
        {
            if (!values.TryGetValue(key, out var value))
                return null;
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
        public string GetString(string key, string defaultValue) => GetString(key) ?? defaultValue;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public string[] GetStringArray(string key) => GetRaw(key) as string[];
        public void PutInt(string key, int value) => values[key] = value;
        public int GetInt(string key, int defaultValue = 0) => GetRaw(key) is int value ? value : defaultValue;
        public void PutLong(string key, long value) => values[key] = value;
        public long GetLong(string key, long defaultValue = 0) => GetRaw(key) switch { long value => value, int value => value, _ => defaultValue };
        public void PutBoolean(string key, bool value) => values[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => GetRaw(key) is bool value ? value : defaultValue;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public Java.Lang.Object GetParcelable(string key) => GetRaw(key) as Java.Lang.Object;
        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle.values)
                values[pair.Key] = pair.Value;
        }
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
    }

    public partial class Build : Java.Lang.Object
    {
        public static string Device => "pririfen_device";
        public static string Manufacturer => "PririFen";
        public static string Model => "PririFen Device";
        public static string Serial => "unknown";

        public partial class VERSION : Java.Lang.Object
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Tiramisu;
            public static string Release => "13";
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
        public static string DirectoryDownloads => "Download";
        public static string DirectoryDocuments => "Documents";
    }
}
