/*
 * Holds the login reply. It is read from the result object of the response envelope, and each
 * field maps to the JSON key named in its attribute.
 */
using System;
using Newtonsoft.Json;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class AuthenticateResponseV2: ImageShackResponseV2
    {
        [JsonProperty("auth_token")]
        public String AuthToken { get; set; }

        [JsonProperty("user_id")]
        public Int32 UserId { get; set; }

        [JsonProperty("email")]
        public String Email { get; set; }

        [JsonProperty("username")]
        public String UserName { get; set; }
    }
}
