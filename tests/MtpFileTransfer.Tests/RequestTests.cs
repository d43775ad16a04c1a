/*
 * Starts the built exe once per request through Devices.Run and checks its JSON lines: answers go
 * to stdout with status 200, mistakes go to stderr with a status and message, and the other stream
 * stays empty.
 */
using Newtonsoft.Json.Linq;
using Xunit;

namespace MtpFileTransfer.Tests
{
    public class RequestTests
    {
        [Fact]
        public void Version_AnswersVersionAndDescription()
        {
            using var devices = new Devices();

            var (stdout, stderr) = devices.Run("{\"action\":\"version\"}");

            var line = Assert.Single(stdout);
            Assert.Empty(stderr);
            Assert.Equal(200, (int)line["status"]!);
            Assert.False(string.IsNullOrEmpty((string?)line["data"]!["Version"]));
            Assert.False(string.IsNullOrEmpty((string?)line["data"]!["Description"]));
        }

        [Fact]
        public void GetDevices_NamesEachConnectedDevice()
        {
            using var devices = new Devices();
            devices.Add("Pixel");
            devices.Add("Camera");

            var line = Assert.Single(devices.Run("{\"action\":\"get_devices\"}").Stdout);

            Assert.Equal(200, (int)line["status"]!);
            // The labels are sorted before comparing, so the check holds whatever order the
            // devices come in.
            Assert.Equal(new[] { "Camera", "Pixel" }, line["data"]!.Select(device => (string?)device["label"]).OrderBy(label => label));
        }

        [Fact]
        public void GetDeviceStorages_ListsStoragesOfTheDeviceThatGetDevicesNames()
        {
            using var devices = new Devices();
            devices.Add("Pixel/Internal");
            devices.Add("Pixel/SDCard");
            // The id is taken from get_devices, where it is the device folder's full path, so the
            // next request names the device just as a caller would.
            var deviceId = (string?)devices.Run("{\"action\":\"get_devices\"}").Stdout[0]["data"]![0]!["deviceId"];

            var line = Assert.Single(devices.Run($"{{\"action\":\"get_device_storages\",\"deviceId\":\"{deviceId}\"}}").Stdout);

            Assert.Equal(200, (int)line["status"]!);
            // Internal sorts before SDCard in ordinal order, so it is the storage reported as
            // fixed and the one expected with isInternal true.
            Assert.Equal(JArray.Parse("[{\"isInternal\":true,\"volumeId\":\"Internal\",\"volumeName\":\"Internal\"}," +
                                      "{\"isInternal\":false,\"volumeId\":\"SDCard\",\"volumeName\":\"SDCard\"}]"),
                line["data"]!, JToken.EqualityComparer);
        }

        [Fact]
        public void BuiltExe_RunsAloneInAnEmptyFolder()
        {
            using var devices = new Devices();
            devices.Add("Pixel/Internal");
            var exe = Path.Combine(devices.Local, "MtpFileTransfer.exe");
            // The exe is copied alone into an empty folder, so this run works only with what the
            // exe carries inside it.
            File.Copy(Devices.BuiltExe, exe);

            var devicesLine = Assert.Single(devices.Run("{\"action\":\"get_devices\"}", exe).Stdout);
            // Phone is not a device id, so this run answers 404 on stderr.
            var storagesLine = Assert.Single(devices.Run("{\"action\":\"get_device_storages\",\"deviceId\":\"Phone\"}", exe).Stderr);

            Assert.Equal("Pixel", (string?)devicesLine["data"]![0]!["label"]);
            Assert.Equal(404, (int)storagesLine["status"]!);
        }

        [Theory]
        [InlineData(null, 405, "Invalid request!")]
        [InlineData("{\"action\":\"format_device\"}", 405, "Invalid action!")]
        [InlineData("{\"action\":\"get_device_storages\",\"deviceId\":\"Pixel\"}", 404, "Device not exist! Pixel")]
        public void Mistakes_AreReportedOnStderr(string? request, int status, string message)
        {
            using var devices = new Devices();

            var (stdout, stderr) = devices.Run(request);

            var line = Assert.Single(stderr);
            Assert.Empty(stdout);
            Assert.Equal(status, (int)line["status"]!);
            Assert.Equal(message, (string?)line["message"]);
        }
    }
}
