// Stand-in for the AssetBundles helper that Unity projects carry: names the running platform, the
// folder under StreamingAssets/AssetBundles that holds its bundles.
using System.Runtime.InteropServices;

namespace AssetBundles
{
    public static class Utility
    {
        public static string GetPlatformName()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                return "Windows";
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                return "OSX";
            return "Linux";
        }
    }
}
