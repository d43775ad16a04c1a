/*
 * Lists the portable devices currently attached and finds one by id or by friendly name. Each call
 * builds a fresh device manager and refreshes its list, so every query reflects the devices
 * attached at that moment.
 */
using PortableDeviceApiLib;
using MtpFileTransfer.Handlers;
using MtpFileTransfer.Models.Data.Devices;

namespace MtpFileTransfer.Managers
{
    public partial class DevicesManager
    {
        public bool IsAvailable(string deviceId)
        {
            var devices = GetConnectedDevices();

            return devices.Any(d => d.DeviceId == deviceId);
        }

        public List<WpdDevice> GetConnectedDevices()
        {
            var devices = new List<WpdDevice>();

            var deviceManager = new PortableDeviceManager();
            // The device list is refreshed first, so devices attached since the last call are
            // included.
            deviceManager.RefreshDeviceList();
            uint deviceCount = 0;

            // This is a two-call pattern: the call with a null array only writes the number of
            // devices into deviceCount, and the second call fills an array of exactly that size.
            deviceManager.GetDevices(null, ref deviceCount);

            if (deviceCount == 0)
            {
                return devices;
            }

            var deviceIds = new string[deviceCount];
            deviceManager.GetDevices(deviceIds, ref deviceCount);

            foreach (var deviceId in deviceIds)
            {
                var friendlyName = _getDeviceFriendlyName(deviceManager, deviceId);

                devices.Add(new WpdDevice()
                {
                    DeviceId = deviceId,
                    FriendlyName = friendlyName
                });
            }

            return devices;
        }

        public PortableDeviceClass? FindDevice(string friendlyName)
        {
            var devices = GetConnectedDevices();

            if (devices.Count == 0)
                return null;

            // The query is lazy. Only the first device whose friendly name matches exactly is
            // wrapped, opened and returned; any later matches are never touched.
            var targets = devices.Where(t => t.FriendlyName == friendlyName).Select(device => new DeviceHandler(device.DeviceId));
            foreach (var target in targets)
            {
                target.Open();
                return target.GetDevice();
            }

            return null;
        }
    }
}
