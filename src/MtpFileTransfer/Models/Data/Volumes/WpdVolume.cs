/*
 * One storage on a device, with its id, its name and whether its type counts as internal storage.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Data.Volumes
{
    public class WpdVolume
    {
        [JsonProperty("isInternal")]
        public bool IsInternal { get; set; } = false;

        [JsonProperty("volumeId")]
        public string Id { get; set; } = string.Empty;

        [JsonProperty("volumeName")]
        public string Name { get; set; } = string.Empty;
    }
}
