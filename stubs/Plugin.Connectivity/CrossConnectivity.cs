// Stand-in for Xam.Plugin.Connectivity, which NuGet does not serve here: the device's network
// state, connected unless the device (as airplane mode does) sets it otherwise.
namespace Plugin.Connectivity
{
    public class Connectivity
    {
        public bool IsConnected { get; set; } = true;
    }

    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }
}
