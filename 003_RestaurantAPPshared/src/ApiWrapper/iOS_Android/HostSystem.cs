using System;
using System.Runtime.InteropServices;

namespace RestaurantApp
{
    /// <summary>
    /// Description of the .NET runtime the program runs on, sent with the kiosk login.
    /// </summary>
    public class HostSystem
    {
        public static HostSystem Current { get; } = new HostSystem
        {
            NETFrameworkRelease = Environment.Version.ToString(),
            NETRuntimes = Uri.EscapeDataString(RuntimeInformation.FrameworkDescription)
        };

        public string NETFrameworkRelease { get; private set; }

        public string NETRuntimes { get; private set; }
    }
}
