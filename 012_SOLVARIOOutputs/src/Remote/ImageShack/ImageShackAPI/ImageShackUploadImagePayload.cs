/*
 * Declares an empty class with no members or serialization attributes.
 */
using Newtonsoft.Json;

namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class ImageShackUploadImagePayload
    {
    }
}
