/*
 * Caches screen metrics from Android DisplayMetrics and converts between pixels and
 * density-independent units; until InitializeScreenUtils runs, every property is null and
 * conversions return NaN.
 */
namespace Unified.Droid.Utils
{
    public static class ScreenUtils
    {
        public static double? ScreenDensity { get; private set; }
        public static double? ScreenDensityDPI { get; private set; }
        public static int? ScreenFullWidth { get; private set; }
        public static int? ScreenFullHeight { get; private set; }
        /// <summary>
        /// Width in dp, truncated toward zero: 1080 pixels at density 3 gives 360; null if either
        /// input is unset.
        /// </summary>
        public static int? ScreenWidth => ScreenFullWidth == null || ScreenDensity == null ? null : (int?)((double?)ScreenFullWidth / ScreenDensity);
        public static int? ScreenHeight=> ScreenFullHeight == null || ScreenDensity == null ? null : (int?)((double?)ScreenFullHeight / ScreenDensity);

        public static void InitializeScreenUtils(Android.Util.DisplayMetrics displayMetrics)
        {
            ScreenDensity = displayMetrics.Density;
            ScreenDensityDPI = (int)displayMetrics.DensityDpi;
            ScreenFullWidth = displayMetrics.WidthPixels;
            ScreenFullHeight = displayMetrics.HeightPixels;
        }

        /// <summary>
        /// Multiplies by density, so 10 dp at density 2.5 gives 25 pixels.
        /// </summary>
        public static double GetPixels(double dps) => dps * (ScreenDensity ?? double.NaN);
        public static double GetDps(double pixels) => pixels / (ScreenDensity ?? double.NaN);
    }
}
