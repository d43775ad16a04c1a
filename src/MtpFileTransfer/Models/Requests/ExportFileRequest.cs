/*
 * Request for a device-to-local copy. sourcePath is the slash-separated path on the storage, and
 * destinationPath is an existing local folder.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Requests
{
    public class ExportFileRequest : DeviceRequest
    {
        [JsonProperty("storageId")]
        public string StorageId { get; set; } = null!;

        [JsonProperty("sourcePath")]
        public string SourcePath { get; set; } = null!;

        [JsonProperty("destinationPath")]
        public string DestinationPath { get; set; } = null!;
    }
}
