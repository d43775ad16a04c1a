/*
 * Request that names a target device through the deviceId field.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Requests
{
    public class DeviceRequest : BaseRequest
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; } = null!;
    }
}
