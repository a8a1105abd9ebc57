// Part of the Android host stand-in: where this device keeps its data (one folder per device; tests set their own).
using System;
using System.IO;

namespace Android.Host
{
    public static class DeviceData
    {
        static string folder;

        public static string Folder
        {
            get => folder ??= Environment.GetEnvironmentVariable("PRIRIFEN_DEVICE_DATA")
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pririfen-device");
            set => folder = value;
        }

        /// <summary>The device's last known position (latitude, longitude); null when it has no fix. The phone stands in
        /// central Lisbon (Rossio) unless told otherwise.</summary>
        public static (double Latitude, double Longitude)? Location { get; set; } = (38.7139, -9.1394);
    }
}
