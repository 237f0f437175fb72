// Members that Program.cs and ApplicationConfiguration.cs call and .NET Framework 4.8 lacks.
using System.Security.Cryptography;

static class FrameworkExtensions
{
    extension(Convert)
    {
        public static string ToHexString(byte[] bytes) => BitConverter.ToString(bytes).Replace("-", "");
    }

    extension(SHA256)
    {
        public static byte[] HashData(byte[] data)
        {
            using var sha = SHA256.Create();
            return sha.ComputeHash(data);
        }
    }

    extension(Application)
    {
        // .NET Framework takes DPI awareness from the application manifest: nothing is set here.
        public static bool SetHighDpiMode(HighDpiMode mode) => false;
    }
}

namespace System.Windows.Forms
{
    public enum HighDpiMode { DpiUnaware, SystemAware, PerMonitor, PerMonitorV2, DpiUnawareGdiScaled }
}
