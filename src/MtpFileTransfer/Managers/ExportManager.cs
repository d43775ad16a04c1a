/*
 * Copies one file from a device storage to a local folder. The constructor opens the device only
 * if it is currently listed and otherwise leaves _device null. Export then looks up the object id
 * for the path, checks the local target, and streams the data in chunks into a new file. After
 * each chunk it records progress in a shared RunningActionInfo under _lock, so another thread can
 * poll GetExportInfo while the copy runs.
 */
using PortableDeviceApiLib;
using MtpFileTransfer.Handlers;
using MtpFileTransfer.Models.Data;
using MtpFileTransfer.Models.Data.Actions;
using MtpFileTransfer.Resources;
using MtpFileTransfer.Utils;

namespace MtpFileTransfer.Managers
{
    public class ExportManager
    {
        private readonly PortableDeviceClass? _device;
        private readonly string _deviceId;

        /// <summary>
        /// Holds the one status, progress and message record for this manager. It is written only
        /// through _setExportFileInfo and read through GetExportInfo.
        /// </summary>
        private readonly RunningActionInfo _info = new();

        private readonly object _lock = new();

        public ExportManager(string deviceId)
        {
            var devicesManager = new DevicesManager();
            _deviceId = deviceId;

            if (devicesManager.IsAvailable(deviceId))
            {
                var connectedDevice = new DeviceHandler(deviceId);
                connectedDevice.Open();

                _device = connectedDevice.GetDevice();
            }
        }

        /// <summary>
        /// Copies the device file at the slash-separated sourcePath on the storage into the local
        /// folder destinationPath, and reports progress after each chunk. Every way out sets a final
        /// status.
        /// </summary>
        public void Export(string sourcePath, string storageId, string destinationPath)
        {
            // The device was not attached when the manager was built, so the export stops here
            // with UnknownDevice and no transfer is attempted.
            if (_device == null)
            {
                _setExportFileInfo(StatusCode.UnknownDevice, null, string.Format(Strings.error_message_device_not_exist, _deviceId));
                return;
            }

            try
            {
                _device.Content(out var content);
                if (content == null)
                {
                    _setExportFileInfo(StatusCode.GeneralError, null, Strings.error_message_get_device_content);
                    return;
                }

                // This VolumesManager is used only for the path lookup and the size query, both
                // run against this manager's own content object. Building it still opens its own
                // connection to the device.
                var volumesManager = new VolumesManager(_deviceId);
                string objectId;
                try
                {
                    // A path segment that cannot be found surfaces as FileNotFoundException and is
                    // reported as UnknownSource. Lookup failures of any other kind fall through to
                    // the outer catch.
                    objectId = volumesManager.GetObjectIdFromPath(content, storageId, sourcePath)!;
                }
                catch (FileNotFoundException)
                {
                    _setExportFileInfo(StatusCode.UnknownSource, null, Strings.error_message_file_not_exists);
                    return;
                }

                if (!Directory.Exists(destinationPath))
                {
                    _setExportFileInfo(StatusCode.UnknownDestination, null, Strings.error_message_directory_not_exists);
                    return;
                }

                // The local file keeps the last segment of the device path. For example,
                // sourcePath "/DCIM/Camera/a.jpg/" trims to ".../a.jpg" and gives
                // destinationPath\a.jpg.
                var targetPath = Path.Combine(destinationPath, Path.GetFileName(sourcePath.TrimEnd('/')));
                if (File.Exists(targetPath))
                {
                    _setExportFileInfo(StatusCode.FileExists, null, Strings.error_message_file_exists);
                    return;
                }

                var fileSize = volumesManager.GetFileSize(content, objectId);
                content.Transfer(out var resources);
                IStream deviceStream;
                uint optimalTransferSize = 0;
                try
                {
                    // Opens the object's default resource for reading. The driver writes its
                    // preferred chunk size into optimalTransferSize, and that value sets the
                    // buffer size below.
                    resources.GetStream(objectId, ref WpdConstants.WPD_RESOURCE_DEFAULT, 0, ref optimalTransferSize, out deviceStream);
                }
                catch (Exception ex)
                {
                    _setExportFileInfo(HResultStatusResolver.ResolveStatus(ex), null, Strings.error_message_opening_stream_failed);
                    return;
                }

                var buffer = new byte[optimalTransferSize];
                ulong copied = 0;
                // CreateNew throws if the file appears between the earlier check and this line,
                // and the outer catch reports that exception.
                using (var target = new FileStream(targetPath, FileMode.CreateNew))
                {
                    while (true)
                    {
                        // The buffer is passed by reference to its first element, so the COM call
                        // fills the array in place. A returned count of zero marks the end of the
                        // stream.
                        deviceStream.RemoteRead(out buffer[0], (uint)buffer.Length, out var count);
                        if (count == 0)
                        {
                            break;
                        }

                        target.Write(buffer, 0, (int)count);
                        copied += count;
                        // Integer percentage that truncates, so 3,000 of 12,000 bytes gives 25.
                        // Each in-progress update also clears the message.
                        _setExportFileInfo(StatusCode.InProgress, (int)(copied * 100 / fileSize), null);
                    }
                }

                _setExportFileInfo(StatusCode.Success, 100, null);
            }
            catch (Exception ex)
            {
                _setExportFileInfo(HResultStatusResolver.ResolveStatus(ex), null, ex.Message);
            }
        }

        /// <summary>
        /// A null status or a null progress leaves that field unchanged. The message is always
        /// overwritten, so passing null clears any earlier text.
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
        /// Returns the live shared object rather than a snapshot, so later updates stay visible
        /// through the returned reference.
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
