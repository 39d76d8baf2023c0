/*
 * Turns a core Document into an ExportedDocument, copying its options, name, path, section titles
 * and slide texts into new arrays of the same lengths. For each slide that has an image path, a
 * render request is built on the WPF dispatcher and queued in one shared AnnotationsRenderBuffer.
 * The request's destination path and size are copied into the slide at once. Rendering itself runs
 * only after every section has been mapped. GetQualityNumber turns the chosen ImageQuality into
 * the number the render request needs.
 */
namespace SOLVARIO.Outputs
{
    using Core.Models;
    using Local;

    public static class ModelExportMapper
    {
        /// <summary>
        /// Without formatOptions, every image is requested at quality 100 and scale 1. With
        /// formatOptions, the quality goes through GetQualityNumber, so an ImageQuality of None
        /// throws. A section with null Slides keeps null Slides in the output instead of an empty
        /// array.
        /// </summary>
        public static ExportedDocument MapToExport(this Document doc, OutputDocumentOptions formatOptions = null)
        {
            var buffer = new Core.BaseImageOperations.AnnotationsRenderBuffer();

            var res = new ExportedDocument();
            res.Options = doc.Options;
            res.Name = doc.Name;
            res.Path = doc.Path;

            res.Sections = new ExportedSection[doc.Sections.Length];
            for (var i = 0; i < doc.Sections.Length; i++)
            {
                res.Sections[i] = new ExportedSection
                {
                    Slides = doc.Sections[i].Slides == null ? null : new ExportedSlide[doc.Sections[i].Slides.Length],
                    Title = doc.Sections[i].Title
                };

                if (doc.Sections[i].Slides != null)
                {
                    for (var j = 0; j < doc.Sections[i].Slides.Length; j++)
                    {
                        var destinationFile = string.Empty;
                        var imageSize = System.Windows.Size.Empty;

                        // Slides without an image, or with an empty image path, keep an empty
                        // RenderedImagePath and Size.Empty.
                        if (doc.Sections[i].Slides[j].Image != null && !string.IsNullOrEmpty(doc.Sections[i].Slides[j].Image.Path))
                        {

                            Core.BaseImageOperations.ImageRenderFileInfo fi = null;
                            // Invoke is synchronous, so fi is set before the next line reads it.
                            // The annotations are serialized to XML on the UI thread.
                            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                            {
                                fi = new Core.BaseImageOperations.ImageRenderFileInfo()
                                {
                                    SourceFile = doc.Sections[i].Slides[j].Image.Path, 
                                    XmlDrawings = Controls.DrawingsSerializer.SaveToXml(doc.Sections[i].Slides[j].Image.Annotations),
                                    Quality = formatOptions != null ? formatOptions.ImageQuality.GetQualityNumber() : 100L,
                                    Scale = formatOptions != null ? formatOptions.ImageScale : 1d,
                                };
                            }));

                            // The request is passed by ref, and DestinationFile and ImageSize are
                            // read back from it right away, before DoRender is called.
                            buffer.Add(ref fi);
                            destinationFile = fi.DestinationFile;
                            imageSize = fi.ImageSize;
                        }

                        res.Sections[i].Slides[j] = new ExportedSlide
                        {
                            Description = doc.Sections[i].Slides[j].Description,
                            Title = doc.Sections[i].Slides[j].Title,
                            RenderedImagePath = destinationFile,
                            Size = imageSize
                        };
                    }
                }
            }
            // The queued images are rendered once, after all slides have taken their target paths.
            buffer.DoRender();
            return res;
        }

        /// <summary>
        /// Maps Low, Medium, Good and High to 25, 50, 75 and 100. None and any other value throw
        /// InvalidOperationException.
        /// </summary>
        public static long GetQualityNumber(this Core.BaseImageOperations.ImageQuality quality)
        {
            switch (quality)
            {
                case Core.BaseImageOperations.ImageQuality.None:
                    throw new System.InvalidOperationException("Invalid image quality value.");
                case Core.BaseImageOperations.ImageQuality.Low:
                    return 25L;
                case Core.BaseImageOperations.ImageQuality.Medium:
                    return 50L;
                case Core.BaseImageOperations.ImageQuality.Good:
                    return 75L;
                case Core.BaseImageOperations.ImageQuality.High:
                    return 100L;
                default:
                    throw new System.InvalidOperationException("Unknown image quality value.");
            }
        }
    }
}
