/*
 * Applies the same white border fade as BlurEdgesOperation, with a fixed band of five pixels. The
 * faded bitmap replaces the caller's. The class is internal, so only code in the same assembly can
 * create it.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using SOLVARIO.Common.Logging;

  using System.Windows;
  using System.Windows.Media.Imaging;

  class DropShadowOperation : IBitmapSourceOperation
  {
    /// <summary>
    /// The band width is fixed, and nothing in the class changes it.
    /// </summary>
    private int shadowHeight = 5;


    public bool Process(ref BitmapSource image)
    {
      SystemLog.Instance.DebugFormat("DropShadowOperation::Process. Image size: {0}, edge size: {1}", new Size(image.PixelWidth, image.PixelHeight), shadowHeight);
      if (shadowHeight == 0)
        return true;


      using (var bitmap = new UnsafeBitmapSource(image))
      {
        for (int i = 0; i < shadowHeight; i++)
        {

          // Columns at left and right distance i come first, then rows at top and bottom distance
          // i, so corner pixels fall in both passes.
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
      // For example, at i 2 a channel of 55 becomes 255 + (-200*2)/5 = 175, while at i 0 every
      // channel becomes 255.
      byte tmpColor = (byte)(wht + (clr - wht) * i / shadowHeight);
      if (tmpColor < color)
        return color;
      return tmpColor;
    }
  }
}
