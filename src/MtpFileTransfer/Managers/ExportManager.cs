using PortableDeviceApiLib;
using MtpFileTransfer.Handlers;
using MtpFileTransfer.Models.Data;
using MtpFileTransfer.Models.Data.Actions;
using MtpFileTransfer.Resources;

namespace MtpFileTransfer.Managers
{
    public class ExportManager
    {
        private readonly PortableDeviceClass? _device;
        private readonly string _deviceId;

        private readonly RunningActionInfo _info = new();

        private readonly object _lock = new();

        /// <summary>
        /// When the device is not connected, _device stays null.
        /// </summary>
        public ExportManager(string deviceId)
        {
            var devicesHandler = new DevicesManager();
            _deviceId = deviceId;

            if (devicesHandler.IsAvailable(deviceId))
            {
                var connectedDevice = new DeviceHandler(deviceId);
                connectedDevice.Open();

                _device = connectedDevice.GetDevice();
            }
        }

        /// <summary>
        /// A null status or progress leaves the field unchanged, but message is always overwritten,
        /// even with null.
        /// </summary>
        private void _setExportFileInfo(StatusCode? statusCode, int? progress, string? message)
        {
            lock (_lock)
            {
                if (statusCode != null)
                {
                    _info.Status = statusCode.Value;
                }

                if (progress != null)
                {
                    _info.Progress = progress.Value;
                }

                _info.Message = message;
            }
        }

        /// <summary>
        /// Returns the shared instance, not a copy, so callers see later updates and read it
        /// outside the lock.
        /// </summary>
        public RunningActionInfo GetExportInfo()
        {
            lock (_lock)
            {
                return _info;
            }
        }
    }
}
