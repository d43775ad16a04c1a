/*
 * Envelope for every result line, holding a status, an optional payload and a message.
 */
using Newtonsoft.Json;
using MtpFileTransfer.Models.Data;

namespace MtpFileTransfer.Models.Responses
{
    public class ApiResponse
    {
        [JsonProperty("status")]
        public StatusCode Status { get; set; }

        [JsonProperty("data")]
        public object? Data { get; set; }

        [JsonProperty("message")]
        public string? Message { get; set; }

        /// <summary>
        /// Serializes the whole envelope as compact, single-line JSON.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.None);
        }
    }
}
