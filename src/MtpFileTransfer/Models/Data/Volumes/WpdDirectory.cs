/*
 * Id and name of a folder object on a device, serialized as directoryId and directoryName.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Data.Volumes
{
    public class WpdDirectory
    {
        [JsonProperty("directoryId")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("directoryName")]
        public string Name { get; set; } = string.Empty;
    }
}
