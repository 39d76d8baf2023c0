/*
 * Holds the optional account whose token ImageShackAPIV2 adds to each request. The parameterless
 * constructor leaves it null.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class ImageShackAPIV2Config: RemoteAPIConfig
    {
        public ImageShackAPIV2Config() {
        }

        public ImageShackAPIV2Config(ImageShackAccount account)
        {
            Account = account;
        }

        public ImageShackAccount Account { get; protected set; }
    }
}
