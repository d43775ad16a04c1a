// Stand-in for the content of a Windows Portable Devices device, worked on a device folder: "DEVICE"
// is the root, each folder directly in the device folder is a storage (the first in name order fixed
// RAM, the others removable RAM, with the free space of the file system that holds them), and below
// them folders and files are the device's objects. An object's id is its path from the device
// folder, so ids stay the same from one run to the next.
// On Windows the real COM interop takes its place.
using System.Runtime.InteropServices;
using PortableDeviceTypesLib;

namespace PortableDeviceApiLib
{
    internal class DeviceContent(string deviceFolder) : IPortableDeviceContent, IPortableDeviceProperties, IPortableDeviceResources
    {
        private const string RootId = "DEVICE";
        private const uint OptimalTransferSize = 256 * 1024;
        private const int ErrorFileNotFound = unchecked((int)0x80070002);

        private static readonly Guid ObjectProperties = new("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid StorageProperties = new("01A3057A-74D6-4E80-BEA7-DC4C212CE50A");
        private static readonly _tagpropertykey ParentIdKey = new() { fmtid = ObjectProperties, pid = 3 };
        private static readonly _tagpropertykey NameKey = new() { fmtid = ObjectProperties, pid = 4 };
        private static readonly _tagpropertykey ContentTypeKey = new() { fmtid = ObjectProperties, pid = 7 };
        private static readonly _tagpropertykey SizeKey = new() { fmtid = ObjectProperties, pid = 11 };
        private static readonly _tagpropertykey StorageTypeKey = new() { fmtid = StorageProperties, pid = 2 };
        private static readonly _tagpropertykey FreeSpaceKey = new() { fmtid = StorageProperties, pid = 5 };
        private static readonly Guid FolderType = new("27E2E392-A111-48E0-AB0C-E17705A05F85");
        private static readonly Guid GenericFileType = new("0085E0A6-8D34-45D7-BC5C-447E59C73D48");

        /// <summary>
        /// The root's children are the storages; below them, folders and files alike.
        /// </summary>
        public void EnumObjects(uint dwFlags, string pszParentObjectID, IPortableDeviceValues pFilter, out IEnumPortableDeviceObjectIDs ppenum)
        {
            var path = _existingPath(pszParentObjectID);
            var children = pszParentObjectID == RootId ? Directory.GetDirectories(path) : Directory.GetFileSystemEntries(path);

            ppenum = new ObjectIdEnumerator(children.Select(Path.GetFileName)
                .OrderBy(name => name, StringComparer.Ordinal)
                .Select(name => _childId(pszParentObjectID, name)));
        }

        public void Properties(out IPortableDeviceProperties ppProperties) => ppProperties = this;

        public void GetValues(string pszObjectID, IPortableDeviceKeyCollection pKeys, out IPortableDeviceValues ppValues)
        {
            var path = _existingPath(pszObjectID);
            var isFolder = Directory.Exists(path);
            var values = new PortableDeviceValuesClass();

            values.Values[NameKey] = Path.GetFileName(path);
            values.Values[ContentTypeKey] = isFolder ? FolderType : GenericFileType;
            if (!isFolder)
            {
                values.Values[SizeKey] = (ulong)new FileInfo(path).Length;
            }

            if (pszObjectID != RootId && pszObjectID.IndexOf('/') < 0)
            {
                var firstStorage = Directory.GetDirectories(deviceFolder).Select(Path.GetFileName).OrderBy(name => name, StringComparer.Ordinal).First();
                // WPD_STORAGE_TYPE_FIXED_RAM is 3, WPD_STORAGE_TYPE_REMOVABLE_RAM 4.
                values.Values[StorageTypeKey] = pszObjectID == firstStorage ? "3" : "4";
                values.Values[FreeSpaceKey] = _freeSpace(path);
            }

            ppValues = values;
        }

        public void CreateObjectWithPropertiesOnly(IPortableDeviceValues pValues, ref string ppszObjectID)
        {
            ppszObjectID = _newObjectId(pValues);
            Directory.CreateDirectory(Path.Combine(deviceFolder, ppszObjectID));
        }

        /// <summary>
        /// The file is made at once and filled through the stream, until its Commit.
        /// </summary>
        public void CreateObjectWithPropertiesAndData(IPortableDeviceValues pValues, out IStream ppData, ref uint pdwOptimalWriteBufferSize, ref string ppszCookie)
        {
            ppData = new DeviceStream(new FileStream(Path.Combine(deviceFolder, _newObjectId(pValues)), FileMode.CreateNew));
            pdwOptimalWriteBufferSize = OptimalTransferSize;
        }

        public void Transfer(out IPortableDeviceResources ppResources) => ppResources = this;

        public void GetStream(string pszObjectID, ref _tagpropertykey Key, uint dwMode, ref uint pdwOptimalBufferSize, out IStream ppStream)
        {
            ppStream = new DeviceStream(File.OpenRead(_existingPath(pszObjectID)));
            pdwOptimalBufferSize = OptimalTransferSize;
        }

        /// <summary>
        /// The id of the object that the values name by parent and name; the parent must exist.
        /// </summary>
        private string _newObjectId(IPortableDeviceValues pValues)
        {
            var properties = ((PortableDeviceValuesClass)pValues).Values;
            var parentId = (string)properties[ParentIdKey];
            _existingPath(parentId);

            return _childId(parentId, (string)properties[NameKey]);
        }

        private static string _childId(string parentId, string name)
        {
            return parentId == RootId ? name : parentId + "/" + name;
        }

        private string _existingPath(string objectId)
        {
            var path = objectId == RootId ? deviceFolder : Path.Combine(deviceFolder, objectId);
            if (!Directory.Exists(path) && !File.Exists(path))
            {
                throw new COMException("No object has the id " + objectId + ".", ErrorFileNotFound);
            }

            return path;
        }

        /// <summary>
        /// Bytes free to an unprivileged user on the file system that holds the path.
        /// </summary>
        private static ulong _freeSpace(string path)
        {
            if (statvfs(path, out var stats) != 0)
            {
                throw new IOException("Can't read the free space of " + path + ".");
            }

            return stats.AvailableBlocks * stats.FragmentSize;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int statvfs(string path, out FileSystemStats stats);

        /// <summary>
        /// The start of glibc's struct statvfs on 64-bit Linux, whose whole size is 112 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Size = 112)]
        private struct FileSystemStats
        {
            public ulong BlockSize;
            public ulong FragmentSize;
            public ulong Blocks;
            public ulong FreeBlocks;
            public ulong AvailableBlocks;
        }
    }

    internal class ObjectIdEnumerator(IEnumerable<string> objectIds) : IEnumPortableDeviceObjectIDs
    {
        private readonly IEnumerator<string> _objectIds = objectIds.GetEnumerator();

        /// <summary>
        /// Gives one id at a time; pcFetched is 0 once all are given.
        /// </summary>
        public void Next(uint cObjects, out string pObjIDs, ref uint pcFetched)
        {
            var fetched = _objectIds.MoveNext();
            pObjIDs = fetched ? _objectIds.Current : null;
            pcFetched = fetched ? 1u : 0u;
        }
    }
}
