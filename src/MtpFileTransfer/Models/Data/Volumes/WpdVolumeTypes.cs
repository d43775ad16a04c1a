/*
 * Storage kinds a device volume can report: undefined, then fixed or removable ROM and RAM.
 */
namespace MtpFileTransfer.Models.Data.Volumes
{
    public enum WpdVolumeTypes
    {
        WpdStorageTypeUndefined,
        WpdStorageTypeFixedRom,
        WpdStorageTypeRemovableRom,
        WpdStorageTypeFixedRam,
        WpdStorageTypeRemovableRam
    }
}
