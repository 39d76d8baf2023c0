/*
 * Describes one image upload. SendAsync turns each property into a form field named by its JSON
 * attribute, and the byte data is sent as a JPEG file part.
 */
using System;
using Newtonsoft.Json;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class UploadSingleRequestV2: ImageShackRequestV2
    {
        /// <summary>
        /// The parameter name is escaped with @ because public is a C# keyword.
        /// </summary>
        public UploadSingleRequestV2(Byte[] data, String album, String title, String description, Boolean @public)
        {
            Data = data;
            Album = album;
            Title = title;
            Description = description;
            Public = @public;
        }

        [JsonProperty("file@")]
        public Byte[] Data { get; set; }

        [JsonProperty("album")]
        public String Album { get; set; }

        [JsonProperty("title")]
        public String Title { get; set; }

        [JsonProperty("description")]
        public String Description { get; set; }

        /// <summary>
        /// Unlike the string fields, which are dropped when null, this value is always sent.
        /// </summary>
        [JsonProperty("public")]
        public Boolean Public { get; set; }
    }
}
