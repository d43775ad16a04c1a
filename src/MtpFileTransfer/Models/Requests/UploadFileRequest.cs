/*
 * Request for a local-to-device copy. sourcePath is a local file, and destinationPath is a
 * slash-separated folder path whose missing folders get created.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Requests
{
    public class UploadFileRequest : DeviceRequest
    {
        [JsonProperty("storageId")]
        public string StorageId { get; set; } = null!;

        [JsonProperty("sourcePath")]
        public string SourcePath { get; set; } = null!;

        [JsonProperty("destinationPath")]
        public string DestinationPath { get; set; } = null!;
    }
}
