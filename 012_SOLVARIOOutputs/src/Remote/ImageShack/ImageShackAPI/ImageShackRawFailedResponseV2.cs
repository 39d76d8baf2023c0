/*
 * Mirrors the response envelope without its result field: success flag, processing time and error,
 * each read from the JSON key in its attribute.
 */
using Newtonsoft.Json;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class ImageShackRawFailedResponseV2
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("process_time")]
        public int ProcessTime { get; set; }

        [JsonProperty("error")]
        public ErrorResponseV2 Error { get; set; }
    }
}
