// Stand-in for the Windows Portable Devices device manager: each folder in the folder that
// MTP_DEVICES_DIR names is one connected device, its path the device id and its name the label.
// On Windows the real COM interop takes its place.
namespace PortableDeviceApiLib
{
    public class PortableDeviceManager
    {
        private string[] _deviceIds = new string[0];

        public void RefreshDeviceList()
        {
            var devicesFolder = Environment.GetEnvironmentVariable("MTP_DEVICES_DIR");
            _deviceIds = Directory.Exists(devicesFolder)
                ? Directory.GetDirectories(devicesFolder).OrderBy(path => path, StringComparer.Ordinal).ToArray()
                : new string[0];
        }

        /// <summary>
        /// With no array, gives the number of devices; with one, fills it and gives how many it holds.
        /// </summary>
        public void GetDevices(string[] pPnPDeviceIDs, ref uint pcPnPDeviceIDs)
        {
            if (pPnPDeviceIDs != null)
            {
                pcPnPDeviceIDs = Math.Min(pcPnPDeviceIDs, (uint)_deviceIds.Length);
                Array.Copy(_deviceIds, pPnPDeviceIDs, (int)pcPnPDeviceIDs);
                return;
            }

            pcPnPDeviceIDs = (uint)_deviceIds.Length;
        }

        /// <summary>
        /// Gives the label's length with its closing null character and, where a buffer is given,
        /// the label itself.
        /// </summary>
        public void GetDeviceFriendlyName(string pszPnPDeviceID, ushort[] pDeviceFriendlyName, ref uint pcchDeviceFriendlyName)
        {
            var label = Path.GetFileName(pszPnPDeviceID) + "\0";
            for (var i = 0; pDeviceFriendlyName != null && i < Math.Min(pcchDeviceFriendlyName, label.Length); i++)
            {
                pDeviceFriendlyName[i] = label[i];
            }

            pcchDeviceFriendlyName = (uint)label.Length;
        }
    }
}
