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
            Assert.Contains("footer_root", restarted);
            Assert.DoesNotContain("login_phone_number_forward", restarted);
        }
    }
}
