using PortableDeviceApiLib;

namespace MtpFileTransfer.Utils
{
    /// <summary>
    /// WPD property keys and content types, as published for the Windows Portable Devices API. They
    /// are fields, not read-only, because the API takes them by ref.
    /// </summary>
    public static class WpdConstants
    {
        private static readonly Guid ObjectProperties = new("EF6B490D-5CD8-437A-AFFC-DA8B60EE4A3C");
        private static readonly Guid StorageObjectProperties = new("01A3057A-74D6-4E80-BEA7-DC4C212CE50A");

        public static _tagpropertykey WPD_OBJECT_PARENT_ID = new() { fmtid = ObjectProperties, pid = 3 };
        public static _tagpropertykey WPD_OBJECT_NAME = new() { fmtid = ObjectProperties, pid = 4 };
        public static _tagpropertykey WPD_OBJECT_CONTENT_TYPE = new() { fmtid = ObjectProperties, pid = 7 };
        public static _tagpropertykey WPD_OBJECT_SIZE = new() { fmtid = ObjectProperties, pid = 11 };

        public static _tagpropertykey WPD_STORAGE_TYPE = new() { fmtid = StorageObjectProperties, pid = 2 };
        public static _tagpropertykey WPD_STORAGE_FREE_SPACE_IN_BYTES = new() { fmtid = StorageObjectProperties, pid = 5 };

        public static _tagpropertykey WPD_RESOURCE_DEFAULT = new() { fmtid = new Guid("E81E79BE-34F0-41BF-B53F-F1A06AE87842"), pid = 0 };

        /// <summary>
        /// The folder content type; only its fmtid is read.
        /// </summary>
        public static _tagpropertykey WPD_CONTENT_TYPE_FOLDER = new() { fmtid = new Guid("27E2E392-A111-48E0-AB0C-E17705A05F85") };
    }
}
