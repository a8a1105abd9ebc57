using System;
using System.IO;
using PririFen.Backend;
using PririFen.Device;
using Xunit;

// the app keeps static state and the backend listens on one port: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PririFen.Tests
{
    /// <summary>A job run as a person would: a new device with its own data folder, against a fresh backend.</summary>
    public abstract class JobTest : IDisposable
    {
        protected const string Phone = "912345678";
        protected const string Password = "Pririfen2024";

        /// <summary>
        /// Each test instance starts a fresh backend, so seeded data is never changed by another
        /// test.
        /// </summary>
        protected BackendServer Backend { get; } = BackendServer.Start();
        /// <summary>
        /// A new GUID per test keeps device folders apart and lets Dispose remove the folder with
        /// everything in it.
        /// </summary>
        protected string DataFolder { get; } = Path.Combine(Path.GetTempPath(), "pririfen-device-" + Guid.NewGuid().ToString("N"));
        protected DeviceDriver Device { get; }

        protected JobTest()
        {
            Device = new DeviceDriver(DataFolder);
        }

        /// <summary>Starts the app and logs in with the seeded client's phone and password (on the test's device unless
        /// another is given); returns the home screen.</summary>
        protected string LogIn(string phone = Phone, string password = Password, DeviceDriver device = null)
        {
            // The default is the test's own device; another driver is passed for a second phone.
            device ??= Device;
            device.Launch();
            device.Type("login_phone_number_input", phone);
            device.Tap("login_phone_number_forward");
            device.Type("login_password_input", password);
            // The returned screen is whatever follows login, which may be a dialog instead of the
            // card.
            return device.Tap("login_password_forward");
        }

        public void Dispose()
        {
            Backend.Dispose();
            Directory.Delete(DataFolder, true);
        }
    }
}
