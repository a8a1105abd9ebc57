/*
 * Checks start-up: with no session the app opens on login. After login, a new driver on the same
 * data folder opens directly on the main app, so the session survives a restart.
 */
using Xunit;

namespace PririFen.Tests
{
    public class StartTests : JobTest
    {
        [Fact]
        public void StartWithoutSessionOpensLoginAndARestartKeepsTheSession()
        {
            Assert.Contains("login_phone_number_forward", Device.Launch());

            Assert.Contains("footer_root", LogIn());

            var restarted = new PririFen.Device.DeviceDriver(DataFolder).Launch();
            Assert.Contains("highlight_action", restarted); // the main app opens on the start-up highlight (the featured news)
            Assert.DoesNotContain("login_phone_number_forward", restarted);
        }
    }
}
