using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace MtpFileTransfer.Tests
{
    /// <summary>
    /// A folder of device folders for MTP_DEVICES_DIR, and the built exe started under Mono with it,
    /// as a caller starts it.
    /// </summary>
    public sealed class Devices : IDisposable
    {
        public static readonly string BuiltExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MtpFileTransfer.exe");

        public string Folder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        /// <summary>
        /// Makes a folder below Folder, such as "Pixel/Internal", and gives its full path.
        /// </summary>
        public string Add(string path)
        {
            return Directory.CreateDirectory(Path.Combine(Folder, path)).FullName;
        }

        /// <summary>
        /// Each line of stdout and of stderr, parsed; no request means no argument.
        /// </summary>
        public (List<JObject> Stdout, List<JObject> Stderr) Run(string? request, string? exe = null)
        {
            var start = new ProcessStartInfo("mono", $"\"{exe ?? BuiltExe}\"" + (request == null ? "" : $" '{request}'"))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables["MTP_DEVICES_DIR"] = Folder;

            using var process = Process.Start(start)!;
            var stderr = process.StandardError.ReadToEndAsync();
            var stdout = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            return (_parse(stdout), _parse(stderr.Result));
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }

        private static List<JObject> _parse(string lines)
        {
            return lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToList();
        }
    }
}
