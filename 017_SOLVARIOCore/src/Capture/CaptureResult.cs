/*
 * Holds one capture's output: the image as a GDI+ Bitmap and a WPF BitmapSource, the window title,
 * the active control's text and the cursor position.
 */
using System.Drawing;
using System.Windows.Media.Imaging;

namespace SOLVARIO.Core.Capture
{
  public class CaptureResult 
  {
    public Bitmap Bitmap { get; set; }
    public BitmapSource BitmapSource { get; set; }
    public string WindowTitle { get; set; }
    public string ActiveControlText { get; set; }
    public System.Drawing.Point CursorPosition { get; set; }
  }
    
}
