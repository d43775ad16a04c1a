using System.Reflection;

namespace MtpFileTransfer.Utils
{
    /// <summary>
    /// Reads the version and description that the build writes into this assembly's attributes.
    /// </summary>
    public static class AppVersion
    {
        public static string? GetAppVersion()
        {
            return typeof(AppVersion).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        }

        public static string? GetAppDescription()
        {
            return typeof(AppVersion).Assembly.GetCustomAttribute<AssemblyDescriptionAttribute>()?.Description;
        }
    }
}
