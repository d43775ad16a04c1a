using System.Diagnostics;
using Newtonsoft.Json.Linq;

namespace MtpFileTransfer.Tests
{
    /// <summary>
    /// A folder of device folders for MTP_DEVICES_DIR and a local folder beside it, and the built exe
    /// started under Mono with them, as a caller starts it.
    /// </summary>
    public sealed class Devices : IDisposable
    {
        public static readonly string BuiltExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MtpFileTransfer.exe");

        private readonly string _root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public Devices()
        {
            Folder = Directory.CreateDirectory(Path.Combine(_root, "devices")).FullName;
            Local = Directory.CreateDirectory(Path.Combine(_root, "local")).FullName;
        }

        public string Folder { get; }

        public string Local { get; }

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
            Directory.Delete(_root, true);
        }

        private static List<JObject> _parse(string lines)
        {
            return lines.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(JObject.Parse).ToList();
        }
    }
}
