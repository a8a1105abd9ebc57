// Stand-in for Mono.Android (Android.Util): screen metrics, unit conversion and the log.
using System;

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Xxhigh = 480,
    }

    public partial class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>The device's screen: 1080 x 2340 pixels at 480 dpi (density 3).</summary>
        public static DisplayMetrics Device { get; } = new DisplayMetrics { Density = 3f, ScaledDensity = 3f, DensityDpi = DisplayMetricsDensity.Xxhigh, WidthPixels = 1080, HeightPixels = 2340, Xdpi = 480f };

        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        public int HeightPixels { get; set; }
        public int WidthPixels { get; set; }
        public float Xdpi { get; set; }
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
        In = 4,
        Mm = 5,
    }

    public partial class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt: return value * metrics.Xdpi / 72f;
                case ComplexUnitType.In: return value * metrics.Xdpi;
                case ComplexUnitType.Mm: return value * metrics.Xdpi / 25.4f;
                default: return value;
            }
        }
    }

    public static partial class Log
    {
        static int Write(string level, string tag, string message)
        {
            // Writes to standard error instead of the device log.
            Console.Error.WriteLine($"{level}/{tag}: {message}");
            return 0;
        }

        public static int Warn(string tag, string msg) => Write("W", tag, msg);
    }
}
