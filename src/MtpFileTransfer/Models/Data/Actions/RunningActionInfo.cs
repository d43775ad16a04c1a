/*
 * Progress record shared between a running transfer and its pollers; when serialized, only the
 * progress value appears in JSON.
 */
using Newtonsoft.Json;

namespace MtpFileTransfer.Models.Data.Actions
{
    public class RunningActionInfo
    {
        [JsonProperty("progress")]
        public int Progress { get; set; } = 0;

        /// <summary>
        /// Status and message are kept out of the JSON and read directly by code.
        /// </summary>
        [JsonIgnore]
        public StatusCode Status { get; set; } = StatusCode.None;

        [JsonIgnore]
        public string? Message { get; set; }
    }
}
