// Stand-in for Xam.Plugin.Connectivity (not served here): IsConnected is the device's network
// switch, which the Android stand-in and the device console turn on and off.
namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();
    }

    public interface IConnectivity
    {
        bool IsConnected { get; set; }
    }

    class DeviceConnectivity : IConnectivity
    {
        public bool IsConnected { get; set; } = true;
    }
}
