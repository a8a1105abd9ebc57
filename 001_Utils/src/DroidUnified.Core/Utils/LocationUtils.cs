using Android.Content.PM;

namespace Unified.Droid.Utils
{
    public static class LocationUtils
    {
        /// <summary>
        /// Request code of the location permission requests.
        /// </summary>
        public const int LocationPermissionRequestCode = 32000;

        private static bool LocationPermissionGranted { get; set; }

        /// <summary>
        /// Records the user's answer to a location permission request.
        /// </summary>
        public static void HandlePermissionRequestResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // Results for other request codes, or null arrays, leave the stored flag as it was.
            if (requestCode != LocationPermissionRequestCode || permissions == null || grantResults == null)
                return;

            // Only the fine-location entry counts. If it is missing or has no matching result, the
            // flag becomes false.
            var index = System.Array.IndexOf(permissions, Android.Manifest.Permission.AccessFineLocation);
            LocationPermissionGranted = index >= 0 && index < grantResults.Length && grantResults[index] == Permission.Granted;
        }
    }
}
