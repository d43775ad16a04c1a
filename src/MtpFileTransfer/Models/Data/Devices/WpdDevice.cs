/*
 * Describes one attached device. Only the id and the friendly name are serialized, as deviceId and
 * label. The other fields are excluded from JSON and default to empty strings.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Data.Devices
{
    public class WpdDevice
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; } = string.Empty;

        [JsonProperty("label")]
        public string FriendlyName { get; set; } = string.Empty;

        [JsonIgnore]
        public string DeviceManufacturer { get; set; } = string.Empty;

        [JsonIgnore]
        public string DeviceModel { get; set; } = string.Empty;

        [JsonIgnore]
        public string DevicePersistentUniqueId { get; set; } = string.Empty;

        [JsonIgnore]
        public string DeviceFirmwareVersion { get; set; } = string.Empty;

        [JsonIgnore]
        public string DeviceSerialNumber { get; set; } = string.Empty;
    }
}
