using System;
using System.IO;
using System.Threading.Tasks;
using CalteviaServer;
using Device;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace Caltevia.Tests
{
    /// <summary>
    /// Each test gets the server stand-in in-process with fresh data and a clean phone: the app is
    /// started the way the device console starts it, and driven with the console's commands.
    /// </summary>
    public abstract class DeviceTestBase : IAsyncLifetime
    {
        protected WebApplication Server { get; private set; }

        protected DeviceSession Phone { get; private set; }

        protected string DataDir { get; } = Path.Combine(Path.GetTempPath(), "caltevia-phone-" + Guid.NewGuid());

        protected virtual string[] ServerArgs => new string[0];

        protected CalteviaServer.ConsumerApi Api => (CalteviaServer.ConsumerApi)Server.Services.GetService(typeof(CalteviaServer.ConsumerApi));

        public async Task InitializeAsync()
        {
            Server = CalteviaServerHost.Build(ServerArgs);
            await Server.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await Server.StopAsync();
            await Server.DisposeAsync();
        }

        /// <summary>
        /// Starts the app on the phone (again, after a quit, with the same data folder).
        /// </summary>
        protected DeviceSession Start()
        {
            Phone = new DeviceSession(DataDir);
            return Phone;
        }

        /// <summary>
        /// A first start that signs in, answers the opt-in page and lands on the property list.
        /// </summary>
        protected DeviceSession SignedIn(string optIn = "notificationEnable")
        {
            Start();
            Phone.Run("tap " + optIn);
            Assert.Equal("PropertyActivity", Phone.TopActivityName);
            return Phone;
        }
    }
}
