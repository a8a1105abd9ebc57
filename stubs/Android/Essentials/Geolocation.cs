// Stand-in for Xamarin.Essentials.Geolocation: the device's last known position (Android.Host.DeviceData.Location),
// null when it has none.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public partial class Location
    {
        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static partial class Geolocation
    {
        /// <summary>
        /// Never checks the location permission, unlike Xamarin.Essentials, which throws
        /// PermissionException when it is denied.
        /// </summary>
        public static Task<Location> GetLastKnownLocationAsync()
        {
            var position = Android.Host.DeviceData.Location;
            return Task.FromResult(position.HasValue ? new Location(position.Value.Latitude, position.Value.Longitude) : null);
        }
    }
}
