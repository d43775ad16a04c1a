/*
 * Common request shape that carries the JSON action field.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Requests
{
    public class BaseRequest
    {
        [JsonProperty("action")]
        public string Action { get; set; } = null!;
    }
}
