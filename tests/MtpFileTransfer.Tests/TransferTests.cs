/*
 * Runs uploads and exports through the built exe against device folders, checking the copied
 * bytes, the progress lines and the status of each mistake. One test instead drives
 * RequeustController twice in this process, with file descriptor 1 pointed at a file.
 */
using System.Runtime.InteropServices;
using MtpFileTransfer.Controllers;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MtpFileTransfer.Tests
{
    /// <summary>
    /// In the MTP_DEVICES_DIR collection because one test here sets that variable in this process.
    /// </summary>
    [Collection("MTP_DEVICES_DIR")]
    public class TransferTests
    {
        private static readonly Random Random = new();

        [Fact]
        public void UploadFile_LandsInNewNestedFolderWithProgress()
        {
            using var devices = new Devices();
            var storage = devices.Add("Pixel/Internal");
            // 3,000,000 bytes is over eleven times the 256 KiB buffer the device offers, so the
            // copy spans many chunks and leaves room for progress lines.
            var source = _writeRandomFile(devices.Local, "song.mp3", 3_000_000);

            var (stdout, stderr) = devices.Run(_upload(devices, "Internal", source, "Music/Albums"));

            Assert.Empty(stderr);
            _assertProgressThenSuccess(stdout);
            // Neither Music nor Albums existed before, so this shows that both levels were created
            // on the storage.
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(storage, "Music", "Albums", "song.mp3")));
        }

        [Fact]
        public void UploadFile_ReportsEachMistake()
        {
            using var devices = new Devices();
            var storage = devices.Add("Pixel/Internal");
            var source = _writeRandomFile(devices.Local, "note.txt", 10);
            File.WriteAllText(Path.Combine(storage, "note.txt"), "already there");
            var tooLarge = Path.Combine(devices.Local, "disk.img");
            using (var file = File.Create(tooLarge))
            {
                // This is one byte more than the whole file system holding the storage, and free
                // space can't exceed that, so the upload must fail with 507.
                file.SetLength(new DriveInfo(storage).TotalSize + 1);
            }

            // Each run is a separate process: an existing note.txt gives 409, an absent SDCard
            // storage gives 407, a missing local source gives 406, and a file that is too large
            // gives 507.
            _assertError(devices, _upload(devices, "Internal", source, ""), 409);
            _assertError(devices, _upload(devices, "SDCard", source, ""), 407);
            _assertError(devices, _upload(devices, "Internal", Path.Combine(devices.Local, "missing.txt"), ""), 406);
            _assertError(devices, _upload(devices, "Internal", tooLarge, ""), 507);
            // The failed large upload must leave no partial file behind.
            Assert.False(File.Exists(Path.Combine(storage, "disk.img")));
        }

        [Fact]
        public void ExportFile_LandsInLocalFolderWithProgress()
        {
            using var devices = new Devices();
            var source = _writeRandomFile(devices.Add("Pixel/Internal/DCIM/Camera"), "photo.jpg", 1_000_000);
            var target = devices.Local;

            var (stdout, stderr) = devices.Run(_export(devices, "DCIM/Camera/photo.jpg", target));

            Assert.Empty(stderr);
            _assertProgressThenSuccess(stdout);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(Path.Combine(target, "photo.jpg")));
        }

        [Fact]
        public void ExportFile_ReportsEachMistake()
        {
            using var devices = new Devices();
            _writeRandomFile(devices.Add("Pixel/Internal/DCIM"), "photo.jpg", 10);
            var target = devices.Local;
            _writeRandomFile(target, "photo.jpg", 10);

            // This request has no deviceId, so the device is not found and the run answers 404.
            _assertError(devices, "{\"action\":\"export_file\",\"storageId\":\"Internal\",\"sourcePath\":\"DCIM/photo.jpg\"}", 404);
            // 406 is for a missing source on the device, 407 for a missing local folder and 409
            // for a name already in the target, matching the meanings in upload.
            _assertError(devices, _export(devices, "DCIM/missing.jpg", target), 406);
            _assertError(devices, _export(devices, "DCIM/photo.jpg", Path.Combine(target, "missing")), 407);
            _assertError(devices, _export(devices, "DCIM/photo.jpg", target), 409);
        }

        [Fact]
        public void Transfers_OneAfterAnotherInOneProcess_EachReportsItsEnd()
        {
            using var devices = new Devices();
            devices.Add("Pixel/Internal");
            var source = _writeRandomFile(devices.Local, "song.mp3", 1_000_000);
            var target = Directory.CreateDirectory(Path.Combine(devices.Local, "out")).FullName;
            var stdout = Path.Combine(devices.Local, "stdout.txt");
            // The controller runs in this process and reads the variable here, not through
            // Devices.Run.
            Environment.SetEnvironmentVariable("MTP_DEVICES_DIR", devices.Folder);

            // ResultManager writes to the process's own stdout, so it is pointed at a file here.
            var savedStdout = dup(1);
            using (var file = File.Create(stdout))
            {
                // On Unix the handle is the file descriptor, so dup2 makes fd 1 write to the file
                // until it is restored.
                dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
                // One controller handles both requests, so the second transfer must also end with
                // 200 after the first.
                var controller = new RequeustController();
                controller.ProcessRequest(new[] { _upload(devices, "Internal", source, "") });
                controller.ProcessRequest(new[] { _export(devices, "song.mp3", target) });
                // Restored before the file is closed, so later output goes to the saved stdout and
                // the file holds only these requests' lines.
                dup2(savedStdout, 1);
            }

            var statuses = File.ReadAllLines(stdout).Select(line => (int)JObject.Parse(line)["status"]!);
            // The number of progress lines varies, so only the two 200 lines, one per transfer,
            // are counted.
            Assert.Equal(2, statuses.Count(status => status == 200));
        }

        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        private static string _upload(Devices devices, string storageId, string sourcePath, string destinationPath)
        {
            // Formatting.None keeps the request on one line, and the device id is the Pixel
            // folder's full path.
            return new JObject
            {
                ["action"] = "upload_file",
                ["deviceId"] = Path.Combine(devices.Folder, "Pixel"),
                ["storageId"] = storageId,
                ["sourcePath"] = sourcePath,
                ["destinationPath"] = destinationPath
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string _export(Devices devices, string sourcePath, string destinationPath)
        {
            return new JObject
            {
                ["action"] = "export_file",
                ["deviceId"] = Path.Combine(devices.Folder, "Pixel"),
                ["storageId"] = "Internal",
                ["sourcePath"] = sourcePath,
                ["destinationPath"] = destinationPath
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        private static string _writeRandomFile(string folder, string name, int size)
        {
            // Random bytes let a byte-for-byte comparison catch dropped, repeated or reordered
            // chunks.
            var bytes = new byte[size];
            Random.NextBytes(bytes);
            var path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>
        /// The 202 lines that the controller's polls caught (a fast copy may leave none), with
        /// progress that never falls, then one 200 line at 100.
        /// </summary>
        private static void _assertProgressThenSuccess(List<JObject> stdout)
        {
            var progress = stdout.Select(line => (int)line["data"]!["progress"]!).ToList();
            // Take skips the last line, so a fast copy with a lone 200 line still passes.
            Assert.All(stdout.Take(stdout.Count - 1), line => Assert.Equal(202, (int)line["status"]!));
            Assert.Equal(200, (int)stdout.Last()["status"]!);
            // Equal to its own sorted copy means the progress never falls: [40, 90, 100] passes,
            // while [40, 30, 100] fails.
            Assert.Equal(progress.OrderBy(percent => percent), progress);
            Assert.Equal(100, progress.Last());
        }

        private static void _assertError(Devices devices, string request, int status)
        {
            var (stdout, stderr) = devices.Run(request);

            Assert.Empty(stdout);
            // A mistake writes exactly one line, and only on stderr.
            Assert.Equal(status, (int)Assert.Single(stderr)["status"]!);
        }
    }
}
