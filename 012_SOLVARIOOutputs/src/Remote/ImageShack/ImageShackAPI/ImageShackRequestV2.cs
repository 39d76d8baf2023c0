/*
 * Base type for request bodies that SendAsync sends as form fields.
 */
namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class ImageShackRequestV2
    {
    }
}
