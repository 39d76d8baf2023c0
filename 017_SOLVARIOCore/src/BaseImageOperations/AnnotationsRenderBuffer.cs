/*
 * Collects annotation render jobs and passes them in batches to the separate-domain renderer. It
 * flushes whenever the summed pixel area of the queued source images passes 15,000,000. Jobs still
 * queued below that limit are rendered only when DoRender is called.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using System.Collections.Generic;

  using SOLVARIO.Core.PDSettings;
  using static SOLVARIO.Core.PDSettings.AppSettings;
  using SOLVARIO.Common.Logging;

  using System.Windows;

  using SOLVARIO.Controls;
  using SOLVARIO.Core;

  public class AnnotationsRenderBuffer
  {
    private const int _maxSquareOfImages = 15000000;
    private List<ImageRenderFileInfo> _renderFileInfos = new List<ImageRenderFileInfo>();
    private int _squareOfImages;
    private General _gs;

    public AnnotationsRenderBuffer()
    {
      this._gs = Bobasoft.IoC.Resolve<ISettingsManager>().Get<General>();    
    }

    public void Add(ref ImageRenderFileInfo fileInfo)
    {
      var imageSize = BitmapSourceFileProvider.GetImageSize(fileInfo.SourceFile);
      fileInfo.DestinationFile = _gs.GenerateTempFileName("", "jpg");
      _renderFileInfos.Add(fileInfo);
      // The area uses the unscaled source size. For example, three 2000×3000 images add 6,000,000
      // each, so the third Add reaches 18,000,000 and renders all three.
      _squareOfImages += (int)(imageSize.Width * imageSize.Height);
      // This is set after the job is queued, but the list holds the same reference, so the queued
      // job sees the size too.
      fileInfo.ImageSize = new Size(imageSize.Width * fileInfo.Scale, imageSize.Height * fileInfo.Scale);
      if (_squareOfImages > _maxSquareOfImages)
        DoRender(); 
    }

    public void DoRender()
    {
      if (_renderFileInfos.Count > 0)
      {
        OtherDomainAnnotationsRenderer.RenderImageInAnotherThreadAndDomain(_renderFileInfos);
        _squareOfImages = 0;
        _renderFileInfos.Clear();
      }
    }
  }
}
