using PortableDeviceApiLib;

namespace MtpFileTransfer.Managers
{
    public partial class DevicesManager
    {
        /// <summary>
        /// Asks once for the label's length, then for the label, which ends in a null character.
        /// </summary>
        private static string _getDeviceFriendlyName(PortableDeviceManager deviceManager, string deviceId)
        {
            uint nameLength = 0;
            deviceManager.GetDeviceFriendlyName(deviceId, null, ref nameLength);

            var name = new ushort[nameLength];
            deviceManager.GetDeviceFriendlyName(deviceId, name, ref nameLength);

            return new string(name.Select(c => (char)c).ToArray()).TrimEnd('\0');
        }
    }
}
