/*
 * Navigates and edits the object tree on one device's storages. The constructor opens the device
 * only if it is listed, and the device-based methods throw WpdDeviceNotExists when it is not.
 * Storages are taken as the children of the root object. Paths are resolved one slash-separated
 * segment at a time by enumerating each parent's children and reading their names.
 * GetUploadDirectoryId builds on _storageExists, _findDirectoryIdByName and _createDirectory to
 * reach or create a folder chain. GetObjectIdFromPath and GetFileSize instead work on a content
 * object passed in by the caller.
 */
using PortableDeviceApiLib;
using System.Runtime.InteropServices;
using MtpFileTransfer.Handlers;
using MtpFileTransfer.Models.Data.Volumes;
using MtpFileTransfer.Exceptions;
using MtpFileTransfer.Utils;
using WebSocketSharp;

namespace MtpFileTransfer.Managers
{
    public class VolumesManager
    {
        private readonly PortableDeviceClass? _device;
        private readonly string _deviceId;
        /// <summary>
        /// Object id of the device root; ListVolumes treats each of its children as a storage.
        /// </summary>
        private const string RootDirectoryId = "DEVICE";

        public VolumesManager(string deviceId)
        {
            _deviceId = deviceId;
            var devicesManager = new DevicesManager();

            if (devicesManager.IsAvailable(deviceId))
            {
                var connectedDevice = new DeviceHandler(deviceId);
                connectedDevice.Open();

                _device = connectedDevice.GetDevice();
            }
        }

        public List<WpdVolume> ListVolumes()
        {
            var volumes = new List<WpdVolume>();

            if (_device == null)
            {
                throw new WpdDeviceNotExists(_deviceId);
            }

            _device.Content(out var content);

            if (content == null)
            {
                return volumes;
            }

            // Every child of the root becomes a volume entry. The loop reads the name and the
            // storage type of each one.
            content.EnumObjects(0, RootDirectoryId, null, out IEnumPortableDeviceObjectIDs enumObjIds);

            uint fetchedCount = 0;
            do
            {
                // Ids are fetched one at a time; a fetched count of zero ends the enumeration.
                enumObjIds.Next(1, out var storageId, ref fetchedCount);
                if (fetchedCount == 0)
                {
                    break;
                }

                content.Properties(out IPortableDeviceProperties properties);
                properties.GetValues(storageId, null, out IPortableDeviceValues values);
                values.GetStringValue(ref WpdConstants.WPD_OBJECT_NAME, out var volumeName);
                values.GetStringValue(ref WpdConstants.WPD_STORAGE_TYPE, out var storageType);

                volumes.Add(new WpdVolume
                {
                    Name = volumeName,
                    Id = storageId,
                    IsInternal = _isInternalStorage(storageType)
                });
            } while (true);

            return volumes;
        }

        /// <summary>
        /// Returns null only when the storage id is not among the listed volumes. An empty path
        /// resolves to the storage itself.
        /// </summary>
        public string? GetUploadDirectoryId(string deviceId, string storageId, string destinationPath)
        {
            if (!_storageExists(storageId))
            {
                return null;
            }

            if (destinationPath.IsNullOrEmpty())
            {
                return storageId;
            }

            // Leading and trailing slashes are dropped first, so "/Music/Albums/" walks "Music"
            // and then "Albums" under the storage.
            var directories = destinationPath.Trim('/').Split('/');
            var directoryId = storageId;

            foreach (var directory in directories)
            {
                // An existing folder with that name is reused; otherwise a new folder is created.
                // The id found or created becomes the parent for the next segment.
                directoryId = _findDirectoryIdByName(directoryId, directory) ?? _createDirectory(directoryId, directory);
            }

            return directoryId;
        }

        public bool FileExist(string parentObjectId, string fileName)
        {
            if (_device == null)
            {
                throw new WpdDeviceNotExists(_deviceId);
            }

            _device.Content(out var content);

            content.EnumObjects(0, parentObjectId, null, out IEnumPortableDeviceObjectIDs enumObjIds);

            if (enumObjIds == null)
            {
                return false;
            }

            uint fetchedCount = 0;

            while (true)
            {
                enumObjIds.Next(1, out var childObjId, ref fetchedCount);

                if (fetchedCount == 0)
                {
                    break;
                }

                content.Properties(out IPortableDeviceProperties properties);
                properties.GetValues(childObjId, null, out IPortableDeviceValues values);
                values.GetStringValue(ref WpdConstants.WPD_OBJECT_NAME, out var name);
                // Matches any child type, not only files, and ignores case in the comparison.
                if (string.Equals(name, fileName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks the path from the storage, matching each segment case-insensitively against any
        /// child object, folder or file. For "/DCIM/a.jpg" it finds "DCIM" under the storage and
        /// then "a.jpg" under it, and returns that last id.
        /// </summary>
        public string? GetObjectIdFromPath(IPortableDeviceContent content, string storageId, string path)
        {
            var pathSegments = path.Trim('/').Split('/');
            var currentParentId = storageId;

            foreach (var segment in pathSegments)
            {
                content.EnumObjects(0, currentParentId, null, out var enumObjIds);
                var childObjId = string.Empty;
                var fetchedCount = 0u;
                var segmentFound = false;

                while (true)
                {
                    enumObjIds.Next(1, out childObjId, ref fetchedCount);

                    if (fetchedCount == 0)
                    {
                        break;
                    }

                    content.Properties(out var properties);
                    properties.GetValues(childObjId, null, out var values);
                    values.GetStringValue(ref WpdConstants.WPD_OBJECT_NAME, out var name);
                    if (name.Equals(segment, StringComparison.OrdinalIgnoreCase))
                    {
                        currentParentId = childObjId;
                        segmentFound = true;
                        break;
                    }
                }

                if (!segmentFound)
                {
                    // A segment with no matching child stops the walk with FileNotFoundException;
                    // ExportManager reports this as UnknownSource.
                    throw new FileNotFoundException(@$"Nie znaleziono segmentu ścieżki '{segment}' na urządzeniu.");
                }
            }

            return currentParentId;
        }

        /// <summary>
        /// Reads the object's size property. The property and values COM objects are released in
        /// the finally block whether or not the read succeeds.
        /// </summary>
        public ulong GetFileSize(IPortableDeviceContent content, string objectId)
        {
            IPortableDeviceProperties? properties = null;
            IPortableDeviceValues? values = null;

            try
            {
                content.Properties(out properties);
                properties.GetValues(objectId, null, out values);
                values.GetUnsignedLargeIntegerValue(ref WpdConstants.WPD_OBJECT_SIZE, out var fileSize);
                return fileSize;
            }
            finally
            {
                if (values != null && Marshal.IsComObject(values))
                {
                    Marshal.ReleaseComObject(values);
                }

                if (properties != null && Marshal.IsComObject(properties))
                {
                    Marshal.ReleaseComObject(properties);
                }
            }
        }

        private List<WpdDirectory> _listDirectories(string parentObjectId)
        {
            if (_device == null)
            {
                throw new WpdDeviceNotExists(_deviceId);
            }

            _device.Content(out var content);

            var result = new List<WpdDirectory>();

            content.EnumObjects(0, parentObjectId, null, out IEnumPortableDeviceObjectIDs enumObjIds);

            if (enumObjIds == null)
            {
                return result;
            }

            uint fetchedCount = 0;

            while (true)
            {
                enumObjIds.Next(1, out var childObjId, ref fetchedCount);

                if (fetchedCount == 0)
                {
                    break;
                }

                content.Properties(out var properties);
                properties.GetValues(childObjId, null, out var values);

                values.GetGuidValue(ref WpdConstants.WPD_OBJECT_CONTENT_TYPE, out var contentType);
                // Only children whose content type equals the folder type's fmtid are kept; files
                // and other objects are skipped.
                if (contentType != WpdConstants.WPD_CONTENT_TYPE_FOLDER.fmtid)
                    continue;

                values.GetStringValue(ref WpdConstants.WPD_OBJECT_NAME, out var name);

                result.Add(new WpdDirectory { Name = name, Id = childObjId });
            }

            return result;
        }

        private string? _findDirectoryIdByName(string parentId, string directoryName)
        {
            var directories = _listDirectories(parentId);
            try
            {
                // The name comparison here is case-sensitive, unlike FileExist. First throws when
                // nothing matches, and the catch turns that into null.
                return directories.First(directory => directory.Name == Path.GetFileName(directoryName)).Id;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool _storageExists(string storageId)
        {
            var volumes = ListVolumes();
            try
            {
                // First throws when no volume has this id, and the catch turns that into false.
                // ListVolumes itself throws if the device is absent, and that exception is not
                // caught here.
                return volumes.First(volume => volume.Id == storageId).Id == storageId;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private string _createDirectory(string parentId, string folderName)
        {
            if (_device == null)
            {
                throw new WpdDeviceNotExists(_deviceId);
            }

            _device.Content(out var content);

            IPortableDeviceValues objectProperties =
                (IPortableDeviceValues)Activator.CreateInstance(
                    typeof(PortableDeviceTypesLib.PortableDeviceValuesClass))!;

            objectProperties.SetStringValue(ref WpdConstants.WPD_OBJECT_PARENT_ID, parentId);
            objectProperties.SetStringValue(ref WpdConstants.WPD_OBJECT_NAME, folderName);
            var folderContentType = WpdConstants.WPD_CONTENT_TYPE_FOLDER.fmtid;
            objectProperties.SetGuidValue(ref WpdConstants.WPD_OBJECT_CONTENT_TYPE,
                ref folderContentType);

            var newDirectoryId = "";
            // The driver writes the new folder's object id into newDirectoryId through the ref
            // argument.
            content.CreateObjectWithPropertiesOnly(objectProperties,
                ref newDirectoryId);

            return newDirectoryId;
        }

        private static bool _isInternalStorage(string storageType)
        {
            // The storage type text is parsed as a WpdVolumeTypes value. Only FixedRom and
            // FixedRam count as internal, and text that does not parse counts as not internal.
            return Enum.TryParse<WpdVolumeTypes>(storageType, out var type) &&
                   type is WpdVolumeTypes.WpdStorageTypeFixedRom or WpdVolumeTypes.WpdStorageTypeFixedRam;
        }
    }
}
