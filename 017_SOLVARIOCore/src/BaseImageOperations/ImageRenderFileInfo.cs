/*
 * Describes one render job: source path, destination path, serialized drawings, JPEG quality and
 * downscale factor. It also carries the scaled output size, which is filled in when the job is
 * queued.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using System.Windows;

  public class ImageRenderFileInfo
  {
    public string SourceFile { get; set; }
    public string DestinationFile { get; set; }
    public string XmlDrawings { get; set; }
    public long Quality { get; set; }
    public double Scale { get; set; }
    public Size ImageSize { get; set; }
  }
}
