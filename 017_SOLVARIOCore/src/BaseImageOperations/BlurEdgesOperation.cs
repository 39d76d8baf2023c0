/*
 * Fades a band of pixels along all four borders towards white. The outermost row and column become
 * pure white, and the fade reaches the original colour at the inner edge of the band. Pixels are
 * edited through UnsafeBitmapSource, and the result replaces the caller's bitmap.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using SOLVARIO.Common.Logging;

  using System.Windows;
  using System.Windows.Media.Imaging;

  public class BlurEdgesOperation : IBitmapSourceOperation
  {
    private int edge;
    public BlurEdgesOperation(int edgeOffset)
    {
      this.edge = edgeOffset;
    }

    
    public bool Process(ref BitmapSource image)
    {
      SystemLog.Instance.DebugFormat("BlurEdgesOperation::Process. Image size: {0}, edge size: {1}", new Size(image.PixelWidth, image.PixelHeight), edge);
      // An edge of zero returns the image unchanged and avoids a division by zero in
      // getWhiteGradient.
      if (edge == 0)
        return true;
      
      
      using (var bitmap = new UnsafeBitmapSource(image))
      {
        for (int i = 0; i < edge; i++)
        {

          // The first loop lightens the left and right columns at distance i. The second lightens
          // the top and bottom rows, so corner pixels are lightened by both loops.
          for (int j = 0; j < image.PixelHeight; j++)
          {
            PixelData data = bitmap[i, j];
            data = getWhiteBlur(data, i);
            bitmap[i, j] = data;
            data = bitmap[image.PixelWidth - i - 1, j];
            data = getWhiteBlur(data, i);
            bitmap[image.PixelWidth - i - 1, j] = data;
          }
          for (int j = 0; j < image.PixelWidth; j++)
          {
            PixelData data = bitmap[j, i];
            data = getWhiteBlur(data, i);
            bitmap[j, i] = data;
            data = bitmap[j, image.PixelHeight - i - 1];
            data = getWhiteBlur(data, i);
            bitmap[j, image.PixelHeight - i - 1] = data;
          }
        }
        image = bitmap.GetModifiedBitmapSource();
      }
      return true;
    }

    private PixelData getWhiteBlur(PixelData pIn, int i)
    {
      return new PixelData
      {
        Red = getWhiteGradient(pIn.Red, i),
        Green = getWhiteGradient(pIn.Green, i),
        Blue = getWhiteGradient(pIn.Blue, i),
        Alpha = pIn.Alpha,
      };
    }
    private byte getWhiteGradient(byte color, int i)
    {
      int clr = color;
      int wht = 255;
      // Mixes white and the channel in proportion i/edge. For example, with edge 10, i 5 and a
      // channel of 100: 255 + (-155*5)/10 = 255 - 77 = 178. At i = 0 the result is always 255.
      byte tmpColor = (byte)(wht + (clr - wht) * i / edge);
      // A channel is never made darker than it was.
      if (tmpColor < color)
        return color;
      return tmpColor;
    }
  }
}
