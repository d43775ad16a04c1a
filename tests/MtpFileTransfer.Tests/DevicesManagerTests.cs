/*
 * Checks that FindDevice picks the device whose folder name is the label, opens it so its first
 * storage can be listed, and gives null for an unknown label.
 */
using MtpFileTransfer.Managers;
using Xunit;

namespace MtpFileTransfer.Tests
{
    /// <summary>
    /// Shared with TransferTests so xUnit runs these one at a time, since both set MTP_DEVICES_DIR
    /// in this process.
    /// </summary>
    [Collection("MTP_DEVICES_DIR")]
    public class DevicesManagerTests
    {
        [Fact]
        public void FindDevice_OpensTheDeviceWithThatLabel()
        {
            using var devices = new Devices();
            devices.Add("Pixel/Internal");
            devices.Add("Camera/Card");
            Environment.SetEnvironmentVariable("MTP_DEVICES_DIR", devices.Folder);

            var camera = new DevicesManager().FindDevice("Camera");

            Assert.NotNull(camera);
            camera!.Content(out var content);
            content.EnumObjects(0, "DEVICE", null, out var storages);
            uint fetched = 0;
            storages.Next(1, out var storageId, ref fetched);
            Assert.Equal("Card", storageId);
            Assert.Null(new DevicesManager().FindDevice("Phone"));
        }
    }
}
