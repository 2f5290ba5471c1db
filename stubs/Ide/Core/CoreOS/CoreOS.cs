// IDE stand-in: operating-system helpers (platform type, file checks).
using System.Runtime.InteropServices;

namespace Core.CoreOS
{
    public class ConstUtils
    {
        public enum OperatingSystemType { WindowsNT, MacOSX, Linux }
    }

    public static class FileIO
    {
        public static bool CheckFileExists(string path) => global::System.IO.File.Exists(path);
    }
}

namespace Core.CoreOS.System
{
    public static class Platform
    {
        public static ConstUtils.OperatingSystemType OSType =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? ConstUtils.OperatingSystemType.WindowsNT
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? ConstUtils.OperatingSystemType.MacOSX
            : ConstUtils.OperatingSystemType.Linux;
    }
}
