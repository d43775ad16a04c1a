using PortableDeviceApiLib;
using MtpFileTransfer.Handlers;
using MtpFileTransfer.Models.Data;
using MtpFileTransfer.Models.Data.Actions;
using MtpFileTransfer.Resources;

namespace MtpFileTransfer.Managers
{
    public class UploadManager
    {
        private readonly PortableDeviceClass? _device;
        private readonly string _deviceId;
        private readonly RunningActionInfo _info = new();

        private readonly object _lock = new();

        /// <summary>
        /// When the device is not connected, _device stays null.
        /// </summary>
        public UploadManager(string deviceId)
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
        /// Returns the shared instance, not a copy; reads after the lock is released may see
        /// partial updates.
        /// </summary>
        public RunningActionInfo GetUploadInfo()
        {
            lock (_lock)
            {
                return _info;
            }
        }

        /// <summary>
        /// A null status or progress keeps the old value; message is always replaced, possibly with
        /// null.
        /// </summary>
        private void _setUploadInfo(StatusCode? statusCode, int? progress, string? message)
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
        /// Splits the file into about five chunks, capped at the device's optimal size and never
        /// below 1 byte. Example: optimal 262144, file 1000000 gives min(262144, 200000) = 200000;
        /// file 3 gives 1.
        /// </summary>
        private static uint _calculateOptimalChunkSize(uint optimalTransferSize, ulong fileSize)
        {
            return (uint)Math.Min(optimalTransferSize, Math.Max(fileSize / 5, 1));
        }
    }
}
