using System.Linq;
using Xunit;

namespace Caltevia.Tests
{
    /// <summary>
    /// Jobs 1, 2, 10 and 11 on the phone: sign in, the property list, sign out, push notifications.
    /// </summary>
    public class SignInDeviceTests : DeviceTestBase
    {
        [Fact]
        public void FirstSignInAsksForNotificationsAndEnableRegistersThePushToken()
        {
            Start();
            Assert.Equal("EnableNotificationActivity", Phone.TopActivityName);
            Assert.Empty(Api.PushTokens);

            Phone.Run("tap notificationEnable");

            Assert.Equal("PropertyActivity", Phone.TopActivityName);
            Assert.Single(Api.PushTokens);
        }
    }
}
