/*
 * Mirrors the whole response envelope of the API.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class ImageShackRawResponseV2
    {
        [JsonProperty("success")]
        public bool Success { get; set; }

        [JsonProperty("process_time")]
        public int ProcessTime { get; set; }

        /// <summary>
        /// Typed as Object so that Newtonsoft keeps either a primitive or a JSON token, which
        /// ImageShackAPIV2 then converts into the expected response type.
        /// </summary>
        [JsonProperty("result")]
        public Object Result { get; set; }

        [JsonProperty("error")]
        public ErrorResponseV2 Error { get; set; }
    }
}
