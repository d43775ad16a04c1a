/*
 * Copies one local file onto a device storage. The constructor opens the device only if it is
 * currently listed. Upload checks the source, resolves or creates the target folder chain, rejects
 * a name that is already present or a file larger than the free space, then creates the object and
 * writes it in chunks. Progress goes into a shared RunningActionInfo under _lock for GetUploadInfo
 * to poll. Every exception inside the transfer is mapped to a status by HResultStatusResolver.
 */
using PortableDeviceApiLib;
using MtpFileTransfer.Handlers;
using MtpFileTransfer.Models.Data;
using MtpFileTransfer.Models.Data.Actions;
using MtpFileTransfer.Resources;
using MtpFileTransfer.Utils;

namespace MtpFileTransfer.Managers
{
    public class UploadManager
    {
        private readonly PortableDeviceClass? _device;
        private readonly string _deviceId;
        private readonly RunningActionInfo _info = new();

        private readonly object _lock = new();

        public UploadManager(string deviceId)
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
        /// Returns the live shared object, so a caller holding it sees later updates without
        /// calling again.
        /// </summary>
        public RunningActionInfo GetUploadInfo()
        {
            lock (_lock)
            {
                return _info;
            }
        }

        /// <summary>
        /// Copies the local file into destinationPath on the storage, making the folders that are
        /// missing, and reports progress after each chunk. Every way out sets a final status.
        /// </summary>
        public void Upload(string sourcePath, string storageId, string destinationPath)
        {
            if (_device == null)
            {
                _setUploadInfo(StatusCode.UnknownDevice, null, string.Format(Strings.error_message_device_not_exist, _deviceId));
                return;
            }

            if (!File.Exists(sourcePath))
            {
                _setUploadInfo(StatusCode.UnknownSource, null, Strings.error_message_file_not_exists);
                return;
            }

            try
            {
                var volumesManager = new VolumesManager(_deviceId);
                // This lookup creates any missing folders along destinationPath. Those folders
                // exist on the device before the name and space checks below run.
                var parentId = volumesManager.GetUploadDirectoryId(_deviceId, storageId, destinationPath);
                if (parentId == null)
                {
                    _setUploadInfo(StatusCode.UnknownDestination, null, Strings.error_message_directory_not_exists);
                    return;
                }

                var fileName = Path.GetFileName(sourcePath);
                // The name comparison ignores case, so "Photo.JPG" counts as present when
                // "photo.jpg" already exists in that folder.
                if (volumesManager.FileExist(parentId, fileName))
                {
                    _setUploadInfo(StatusCode.FileExists, null, Strings.error_message_file_exists);
                    return;
                }

                var fileSize = (ulong)new FileInfo(sourcePath).Length;
                _device.Content(out var content);
                content.Properties(out var properties);
                // A null key list reads the storage object's properties, and the free byte count
                // is taken from them. The check runs before the file object is created on the
                // device.
                properties.GetValues(storageId, null, out var storageValues);
                storageValues.GetUnsignedLargeIntegerValue(ref WpdConstants.WPD_STORAGE_FREE_SPACE_IN_BYTES, out var freeSpace);
                if (fileSize > freeSpace)
                {
                    _setUploadInfo(StatusCode.NoEnoughSpace, null, Strings.error_message_no_enough_space);
                    return;
                }

                var objectProperties = (IPortableDeviceValues)new PortableDeviceTypesLib.PortableDeviceValuesClass();
                objectProperties.SetStringValue(ref WpdConstants.WPD_OBJECT_PARENT_ID, parentId);
                objectProperties.SetStringValue(ref WpdConstants.WPD_OBJECT_NAME, fileName);
                objectProperties.SetUnsignedLargeIntegerValue(ref WpdConstants.WPD_OBJECT_SIZE, fileSize);

                IStream deviceStream;
                uint optimalTransferSize = 0;
                string? cookie = null;
                try
                {
                    // Creates the file object under parentId with its name and size. It returns a
                    // stream to write the data into and the driver's suggested transfer size.
                    content.CreateObjectWithPropertiesAndData(objectProperties, out deviceStream, ref optimalTransferSize, ref cookie);
                }
                catch (Exception ex)
                {
                    _setUploadInfo(HResultStatusResolver.ResolveStatus(ex), null, Strings.error_message_opening_stream_failed);
                    return;
                }

                // The chunk is at most a fifth of the file but no larger than the driver's size.
                var buffer = new byte[_calculateOptimalChunkSize(optimalTransferSize, fileSize)];
                ulong written = 0;
                using (var source = File.OpenRead(sourcePath))
                {
                    int count;
                    while ((count = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The buffer is passed by reference to its first element, and only the
                        // first count bytes are sent. The final read may fill less than the whole
                        // buffer.
                        deviceStream.RemoteWrite(ref buffer[0], (uint)count, out _);
                        written += (ulong)count;
                        // Integer percentage; for a 1,000-byte file, 400 bytes written gives 40. A
                        // zero-length source never enters the loop.
                        _setUploadInfo(StatusCode.InProgress, (int)(written * 100 / fileSize), null);
                    }
                }

                // Commit finishes the object's data stream. Success is reported only after it
                // returns.
                deviceStream.Commit(0);
                _setUploadInfo(StatusCode.Success, 100, null);
            }
            catch (Exception ex)
            {
                _setUploadInfo(HResultStatusResolver.ResolveStatus(ex), null, ex.Message);
            }
        }

        /// <summary>
        /// A null status or a null progress leaves that field unchanged. The message is always
        /// replaced, so progress updates clear earlier text.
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
        /// For example, a suggested size of 262,144 and a file of 1,000,000 bytes gives
        /// min(262,144, 200,000) = 200,000. A 3-byte file gives 3/5 = 0, which the Max raises to a
        /// 1-byte chunk.
        /// </summary>
        private static uint _calculateOptimalChunkSize(uint optimalTransferSize, ulong fileSize)
        {
            return (uint)Math.Min(optimalTransferSize, Math.Max(fileSize / 5, 1));
        }
    }
}
