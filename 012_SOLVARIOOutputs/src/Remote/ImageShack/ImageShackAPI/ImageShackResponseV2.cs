/*
 * Base type for the typed results read from response envelopes.
 */
namespace SOLVARIO.Outputs.Remote.ImageShack.ImageShackAPI
{
    public class ImageShackResponseV2
    {
    }
}
