/*
 * Holds the settings for one capture: capture type, timeout, mouse button and capture rectangle.
 */
namespace SOLVARIO.Core.Capture
{
  using System.Drawing;
  using System.Windows.Forms;
  using SOLVARIO.Common;

  using static SOLVARIO.Core.PDSettings.AppSettings;

  public class CaptureParams
  {
    public CaptureType CaptureType { get; set; }
    public int CaptureTimeout { get; set; }
    public MouseButtons MouseButton { get; set; }
    public Rectangle CaptureRectangle { get; set; }
  }

}
