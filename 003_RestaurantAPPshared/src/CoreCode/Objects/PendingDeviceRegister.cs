/*
 * Carries the details for registering a device: platform, device UID, FCM token, name and model.
 */
namespace RestaurantApp.Model
{
    public class PendingDeviceRegister
    {
        public Manager.PlatformEnum platform { get; set; }

        public string deviceUID { get; set; }

        public string FCMToken { get; set; }

        public string deviceName { get; set; }

        public string deviceModel { get; set; }
    }
}
