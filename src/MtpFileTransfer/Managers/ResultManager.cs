/*
 * Writes one ApiResponse as a line of JSON for each call, to standard output for the None, Success
 * and InProgress statuses and to standard error for every other status. A static lock keeps lines
 * from concurrent callers from interleaving.
 */
using Newtonsoft.Json;
using MtpFileTransfer.Models.Data;
using MtpFileTransfer.Models.Responses;

namespace MtpFileTransfer.Managers
{
    public static class ResultManager
    {
        private static readonly object LockObject = new object();

        public static void ProcessResult(StatusCode status, object? data, string message = "")
        {
            lock (LockObject)
            {
                using var stdout = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
                using var stderr = new StreamWriter(Console.OpenStandardError()) { AutoFlush = true };

                var result = new ApiResponse
                {
                    Status = status,
                    Data = data,
                    Message = message
                };

                // This status set decides the stream. For example, FileExists or UnknownDevice
                // goes to stderr, while progress updates go to stdout.
                if (status is StatusCode.None or StatusCode.Success or StatusCode.InProgress)
                {
                    stdout.WriteLine(JsonConvert.SerializeObject(result) ?? "");
                }
                else
                {
                    stderr.WriteLine(JsonConvert.SerializeObject(result) ?? "");
                }
            }
        }
    }
}
