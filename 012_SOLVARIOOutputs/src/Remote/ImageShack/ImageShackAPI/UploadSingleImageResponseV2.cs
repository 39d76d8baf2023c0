/*
 * Holds the upload reply: account storage figures, counts of passed and failed images, and the
 * uploaded images, each read from the JSON key in its attribute.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class UploadSingleImageResponseV2: ImageShackResponseV2
    {
        [JsonProperty("max_filesize")]
        public Int32 MaxFileSize { get; set; }

        [JsonProperty("space_limit")]
        public Int32 SpaceLimit { get; set; }

        [JsonProperty("space_used")]
        public Int32 SpaceUsed { get; set; }

        [JsonProperty("space_left")]
        public Int32 SpaceLeft { get; set; }

        [JsonProperty("passed")]
        public Int32 Passed { get; set; }

        [JsonProperty("failed")]
        public Int32 Failed { get; set; }

        /// <summary>
        /// Hidden from designers and IntelliSense; callers are meant to use Image.
        /// </summary>
        [JsonProperty("images")]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ImageModelV2[] Images { get; set; }

        /// <summary>
        /// Returns the first uploaded image, or null when the array is empty. A missing images key
        /// leaves the array null, and then the getter throws.
        /// </summary>
        public ImageModelV2 Image {
            get {
                if (Images.Length == 0)
                    return null;

                return Images[0];
            }
        }
    }
}
