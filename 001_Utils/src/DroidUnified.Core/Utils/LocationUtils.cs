using Android.Content.PM;

namespace Unified.Droid.Utils
{
    public static class LocationUtils
    {
        /// <summary>
        /// Código dos pedidos de permissão de localização.
        /// </summary>
        private const int LocationPermissionRequestCode = 32000;

        private static bool LocationPermissionGranted { get; set; }

        /// <summary>
        /// Regista a resposta do utilizador a um pedido de permissão de localização.
        /// </summary>
        public static void HandlePermissionRequestResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode != LocationPermissionRequestCode || permissions == null || grantResults == null)
                return;

            var index = System.Array.IndexOf(permissions, Android.Manifest.Permission.AccessFineLocation);
            LocationPermissionGranted = index >= 0 && index < grantResults.Length && grantResults[index] == Permission.Granted;
        }
    }
}
