/*
 * Runs a batch of annotation renders inside a temporary AppDomain on a dedicated STA thread and
 * blocks the caller until it finishes. The jobs are flattened into strings that become the new
 * domain's initializer arguments. ImageAnnotationsRenderer.RenderImageList therefore does the work
 * while the domain is being created.
 */
namespace SOLVARIO.Core.BaseImageOperations
{
  using System;
  using System.Collections.Generic;
  using System.Windows;
  using System.Linq;

  using SOLVARIO.Controls;
  using System.Threading;
  using System.Security.Policy;
  using SOLVARIO.Common.Logging;
  using System.Globalization;
  public class OtherDomainAnnotationsRenderer
  {
    const string ImageProcessingDomainName = "ImageProcessingDomain";
    public static void RenderImageInAnotherThreadAndDomain(List<ImageRenderFileInfo> filesToRender)
    {
      AppDomainSetup domSetup = new AppDomainSetup();
      domSetup.AppDomainInitializer = new AppDomainInitializer(ImageAnnotationsRenderer.RenderImageList);
      List<string> args = new List<string>();
      // A leading count, then five strings per job in the order RenderImageList reads them.
      args.Add(filesToRender.Count().ToString(CultureInfo.InvariantCulture));
      foreach (var fileInfo in filesToRender)
      {
        args.Add(fileInfo.SourceFile);
        args.Add(fileInfo.DestinationFile);
        args.Add(fileInfo.XmlDrawings);
        args.Add(fileInfo.Quality.ToString());
        args.Add(fileInfo.Scale.ToString());        
      }
      
      ThreadStart starter = delegate()
      {
        domSetup.AppDomainInitializerArguments = args.ToArray();
        // Creating the domain runs the initializer with these arguments. Unloading it right after
        // discards the domain once the jobs have run.
        AppDomain newApp = AppDomain.CreateDomain(ImageProcessingDomainName, new Evidence(AppDomain.CurrentDomain.Evidence), domSetup);
        AppDomain.Unload(newApp);
      };
      Thread th = new Thread(starter);
      th.SetApartmentState(ApartmentState.STA);
      th.Start();
      // Join keeps the call synchronous, so the renders have run by the time it returns.
      th.Join();
    }  
  }
}
