/*
 * Burns vector annotations into bitmaps and saves the results. It can be called directly or run as
 * an AppDomain initializer that receives paths and serialized drawings as strings. The string
 * entry points parse the arguments, load and freeze the image, deserialize the drawings and call
 * RenderImageSource, which chooses the thread that draws. RenderTargetBitmap lays the drawings out
 * in a DrawingControl over the image and renders the control at the source's pixel size. It then
 * shrinks the result when the scale is below 1.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using System;
  using System.Collections.Generic;

  using System.Windows;
  using System.Windows.Media.Imaging;
  using System.Windows.Media;

  using SOLVARIO.Controls;
  using System.Threading;

  public class ImageAnnotationsRenderer
  {
    #region singleton

    private static ImageAnnotationsRenderer _extension;
    private ImageAnnotationsRenderer() { }
    /// <summary>
    /// Created on first access. Only the instance RenderImage overload needs it.
    /// </summary>
    public static ImageAnnotationsRenderer Instance
    {
      get { return _extension ?? (_extension = new ImageAnnotationsRenderer()); }
    }

    #endregion

    public static BitmapSource RenderImageSource(BitmapSource imageSource, IList<GraphicsBase> annotations, double scale)
    {
      BitmapSource targetBitmap = null;
      // Asks for STA on the current thread. This only takes effect if the thread's apartment has
      // not been fixed yet.
      Thread.CurrentThread.TrySetApartmentState(ApartmentState.STA);
      // Without a WPF Application the drawing runs on the calling thread. Otherwise it runs
      // synchronously on the application's dispatcher, and the result is frozen so the calling
      // thread can use it.
      if (Application.Current == null)
        targetBitmap = RenderTargetBitmap(imageSource, annotations, scale);
      else
        Application.Current.Dispatcher.Invoke(
          System.Windows.Threading.DispatcherPriority.Render,
          (ThreadStart)delegate
          {
            targetBitmap = RenderTargetBitmap(imageSource, annotations, scale);
            targetBitmap.Freeze();
          });
      return targetBitmap;
    }

    /// <param name="args">путь к исходнику, путь к целевому файлу и XmlString(Drawings)</param>
    public static void RenderImage(string[] args)
    {
      // Quality "1" and scale "1" mean no downscaling and a JPEG saved at quality level 1.
      RenderImage(args[0], args[1], args[2], "1", "1");
    }
    /// <param name="args">последовательноать из набора: путь к исходнику, путь к целевому файлу и XmlString(Drawings)</param>
    public static void RenderImageList(string[] args)
    {
      // args[0] holds the job count and is skipped. Each job takes five entries, so 11 entries
      // give jobs starting at indexes 1 and 6.
      for (int i = 1; i < args.Length; i += 5)
        RenderImage(args[i], args[i + 1], args[i + 2], args[i + 3], args[i + 4]);
    }

    /// <param name="sourceImage">путь к исходнику</param>
    /// <param name="destinationImage">путь к целевому файлу</param>
    /// <param name="annotations">XmlString(Drawings)</param>
    /// <param name="sQuality">качество jpg изображения</param>
    /// <param name="sScale">масштаб для уменьшения</param>
    public static void RenderImage(string sourceImage, string destinationImage, string annotations, string sQuality, string sScale)
    {
      // Both values are parsed with the current culture.
      double scale = double.Parse(sScale);
      long quality = long.Parse(sQuality);
      BitmapSource imageSource = BitmapSourceFileProvider.LoadImage(sourceImage);
      imageSource.Freeze();
      BitmapSource result = RenderImageSource(imageSource, DrawingsSerializer.LoadXml(annotations), scale);
      BitmapSourceFileProvider.SaveImage(destinationImage, result, ImageSaveFormat.Jpg, quality);
    }

    /// <summary>
    /// Соединяет растровое изображение с графическими объектами
    /// </summary>
    /// <param name="annotations">Коллекция графических объектов</param>    
    /// <returns>Растровое изображение с графическими объектами</returns>
    
    public System.Windows.Size RenderImage(string sourceImage, string destinationImage, IList<GraphicsBase> annotations)
    {
      // нет аннотаций - сохраниить как есть 
      if (annotations.Count == 0)
      {
        // File.Copy throws if the destination already exists. The returned size is read from the
        // copy.
        System.IO.File.Copy(sourceImage, destinationImage);
        return BitmapSourceFileProvider.GetImageSize(destinationImage);
      }
      BitmapSource imageSource = BitmapSourceFileProvider.LoadImage(sourceImage);
      imageSource.Freeze();
      BitmapSource result = RenderImageSource(imageSource, annotations, 1);
      BitmapSourceFileProvider.SaveImage(destinationImage, result,
          ImageSaveFormat.Png,
          100);
      // The source's pixel size equals the saved image's size, because a scale of 1 skips
      // resizing.
      return new System.Windows.Size(imageSource.PixelWidth, imageSource.PixelHeight);
    }

    private static BitmapSource RenderTargetBitmap(BitmapSource imageSource, IList<GraphicsBase> annotations, double scale)
    {
      BitmapSource bitmap = null;
      if (annotations.Count > 0)
      {
        var firstAnnotation = annotations[0];
        // If the drawings already have a parent, the control gets copies made through an XML round
        // trip instead of the originals.
        if (firstAnnotation.Parent != null)
        {
          var s = DrawingsSerializer.SaveToXml(annotations);
          var tmp = DrawingsSerializer.LoadXml(s);
          annotations = tmp;
        }

        DrawingControl control = new DrawingControl()
        {
          Background = new SolidColorBrush(Colors.Transparent),
          ActualScale = 1,
          Source = imageSource,
          Drawings = new System.Collections.ObjectModel.ObservableCollection<GraphicsBase>(annotations)
        };
        // Measuring with unbounded space and arranging at the desired size lays the control out at
        // its natural size before capture.
        control.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
        control.Arrange(new Rect(control.DesiredSize));       
        // Uses the pixel size and DPI of the source, so the bitmap matches the source in pixels.
        bitmap = new RenderTargetBitmap(imageSource.PixelWidth, imageSource.PixelHeight, imageSource.DpiX, imageSource.DpiY, PixelFormats.Default);              
        // Waiting on an empty SystemIdle callback lets all higher-priority dispatcher work, such
        // as layout, finish before the control is rendered.
        control.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.SystemIdle, new Action(delegate { }));       
        (bitmap as RenderTargetBitmap).Render(control);
        // Emptying and dropping the collection detaches the drawings from the throwaway control.
        control.Drawings.Clear();
        control.Drawings = null;
      }
      // Only reductions are applied, and with no annotations the source itself is scaled. For
      // example, 2000×1000 at 0.5 becomes 1000×500, with sizes truncated.
      if (scale < 1.0)
      {
        bitmap = bitmap ?? imageSource.Clone();
        int height = (int)(imageSource.PixelHeight * scale);
        int width = (int)(imageSource.PixelWidth * scale);
        Rect rect = new Rect(new Size(width, height));
        DrawingGroup group = new DrawingGroup();
        RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.HighQuality);
        group.Children.Add(new ImageDrawing(bitmap, rect));
        DrawingVisual visual = new DrawingVisual();
        using (DrawingContext ctx = visual.RenderOpen())
        {
          ctx.DrawDrawing(group);
        }
        // The scaled canvas uses 96 DPI so that drawing units map one-to-one onto its pixels.
        bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
        (bitmap as RenderTargetBitmap).Render(visual);
      }
      // Reached when there are no annotations and no reduction. A frozen copy of the source is
      // returned.
      if (bitmap == null)
      {
        bitmap = imageSource.Clone();
        bitmap.Freeze();
      }
      return bitmap;
    }
  }
}
