using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using System.Xml.Linq;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Common.FileSystem;
using SOLVARIO.Outputs.Data;
using SOLVARIO.UI;
using Se7enRedLines.UI;
using SOLVARIO.Capturing;

namespace SOLVARIO.Outputs.Local
{
    /// <summary>
    /// Base for exporters that turn an article or a manual into an export model on disk. The
    /// document type fixes Mode once, in the constructor.
    /// </summary>
    public abstract class DocumentExporter : Exporter
    {
        private readonly DocumentBase _document;
        private readonly ExporterProperties _properties;

        protected DocumentExporter(DocumentBase document, ExporterProperties properties)
        {
            _document = document;
            _properties = properties;
            if (_document is DocumentArticle)
                Mode = DocumentExportMode.Article;
            else if (_document is DocumentManual)
                Mode = DocumentExportMode.Manual;

            // Mode keeps its default when the document is neither an article nor a manual, so
            // construction fails here rather than later in BuildExportModelAsync.
            if (Mode == default(DocumentExportMode))
                throw new InvalidOperationException("Invalid document type");
        }

        public DocumentExportMode Mode { get; private set; }

        /// <summary>
        /// Only image media is supported. The index is zero-padded to four digits, so index 7 with
        /// a ".png" extension gives "image0007.png" before AssetsFileNameFormat wraps it.
        /// </summary>
        protected string BuildMediaPath(string root, DocumentArticleMedia media, int index)
        {
            if (media is DocumentArticleMediaImage)
            {
                var image = (DocumentArticleMediaImage)media;
                var format = ImageFormatHelper.GetExtension(image.ImageFormat);
                var fileName = string.Format("image{0:D4}{1}", index, format);
                var path = Path.Combine(root, string.Format(_properties.AssetsFileNameFormat, fileName));
                return path;
            }

            throw new NotSupportedException();
        }

        protected Task<ExportDocumentBase> BuildExportModelAsync()
        {
            // The model is built on a pool thread under the shared cancellation token. A token
            // cancelled before start means the delegate never runs.
            return Task.Factory.StartNew<ExportDocumentBase>(() =>
                {
                    switch (Mode)
                    {
                        case DocumentExportMode.Article:
                            return BuildExportArticleModel(_exportFolderPath, _document as DocumentArticle);
                        case DocumentExportMode.Manual:
                            return BuildExportManualModel(_exportFolderPath, _document as DocumentManual);
                        default:
                            throw new InvalidOperationException("Invalid mode");
                    }
                }, _cancellationToken.Token);
        }

        /// <summary>
        /// Each chapter folder is created under the manual assets folder. Draft articles are
        /// skipped, and each remaining article is reopened from its own file to build its model.
        /// </summary>
        protected ExportManual BuildExportManualModel(string exportRoot, DocumentManual manual)
        {
            var manualAssetsPath = GetManualAssetsPath(exportRoot, manual);
            var chapters = new List<ExportManualChapter>();
            foreach (var chapter in manual.Chapters)
            {
                var chapterPath = GetChapterPath(manualAssetsPath, chapter);
                // The returned path may differ from the requested one, so the created path is kept
                // and used for everything below.
                chapterPath = chapterPath.CreateDirectoryInUniqWay();

                var articles = new List<ExportArticle>();
                foreach (
                    var article in chapter.Articles.Where(a => !a.IsDraft))
                {
                    var articlePath = GetArticlePath(chapterPath, article);
                    // An empty ArticleDirectoryFormat (the default) makes the article path equal
                    // the chapter path. Articles are then written straight into the chapter
                    // folder, and creating a second folder is skipped.
                    if (articlePath != chapterPath)
                        articlePath = articlePath.CreateDirectoryInUniqWay();

                    var model = PdFile.Open(article.Path) as DocumentArticle;
                    articles.Add(BuildExportArticleModel(articlePath, model));
                }

                chapters.Add(new ExportManualChapter(chapter.Id, chapter.Title, articles.ToArray(), chapterPath));
            }

            return new ExportManual(manual.Title, manual.Description, new ExportAuthor(manual.Author.Name), chapters.ToArray(), exportRoot, manualAssetsPath);
        }

        /// <summary>
        /// Renders every step that has media into the media folder and numbers the files from 1 in
        /// step order. It then builds one export step for every step, with or without media.
        /// </summary>
        protected ExportArticle BuildExportArticleModel(string exportRoot, DocumentArticle article)
        {
            var articleAssetsPath = GetArticleAssetsPath(exportRoot, article);
            articleAssetsPath = articleAssetsPath.CreateDirectoryInUniqWay();

            var articleAssetsMediaPath = GetArticleAssetsMediaPath(articleAssetsPath, article);
            articleAssetsMediaPath = articleAssetsMediaPath.CreateDirectoryInUniqWay();

            var sections = article.Sections.Select(s => new ExportArticleSection(s.Id, s.Title)).ToArray();
            var steps = new List<ExportArticleStep>();
            TryCancel();

            var mediaCollection = new Dictionary<Guid, ExportArticleMedia>();
            var currentMediaIndex = 1;

            // Only steps with media consume an index, so image numbers stay dense even when steps
            // lack media.
            foreach (var step in article.Steps.Where(s => s.Media != null))
            {
                ExportArticleMedia media;
                if (step.Media is DocumentArticleMediaImage)
                {
                    if (_properties.HasWatermark)
                    {
                        // Any failure while building the watermark is swallowed, so the image is
                        // still rendered without it.
                        try
                        {
                            var documentArticleMediaImage = (DocumentArticleMediaImage)step.Media;
                            var imageSize = ImagingHelper.GetImageSize(documentArticleMediaImage.MediaPath);
                            // The font starts at one sixth of the image height. If the text is
                            // then wider than the image, the size becomes width divided by the 8
                            // letters of the title. Either way it is floored at 20. For a 1200x600
                            // image the start is 100.
                            var fontSizeH = (int)imageSize.Height / 6;
                            var title = "VALTEVIK";
                            var formattedText = new FormattedText(title, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), fontSizeH, Brushes.Black);
                            if (imageSize.Width < formattedText.Width)
                            {
                                fontSizeH = (int)imageSize.Width / title.Length;
                            }
                            fontSizeH = fontSizeH < 20 ? 20 : fontSizeH;
                            formattedText.SetFontSize(fontSizeH);
                            // The text box is 1.2 times the text width and is centred on the
                            // image.
                            var newRect = new MediaRect((int)(imageSize.Width - (formattedText.Width * 1.2)) / 2, (int)(imageSize.Height - formattedText.Height) / 2, (int)(formattedText.Width * 1.2), (int)formattedText.Height);
                            var color = new MediaColor(0, 0, 0, 19);
                            var color2 = new MediaColor(0, 0, 0, 40);
                            var item = new MediaDrawingText(Guid.NewGuid(), newRect, title, new MediaDrawingShapeParams(new MediaFont(fontSizeH, "Arial", FontStyles.Normal.ToString(), FontWeights.Bold.ToString(), FontStretches.Normal.ToString(), "None", TextAlignment.Center.ToString(), color, MediaShadowType.Glow), new MediaColor(255, 255, 255, 1), new MediaColor(255, 255, 255, 1), 2.0, new MediaDashStyle(new double[] { 0 }, 0), MediaShadowType.None));
                            var mediaDrawingLineParams = new MediaDrawingLineParams(MediaArrowType.None, color2, 2.0, new MediaDashStyle(new double[] { 0 }, 0), MediaShadowType.Glow);
                            // Four faint lines run from the corners toward the text box. The other
                            // three mirror the first line's end point across the image centre
                            // lines.
                            var item2 = new MediaDrawingLine(Guid.NewGuid(), new MediaPoint(0, 0), new MediaPoint((int)imageSize.Width / 2 - newRect.Height / 2, (int)((imageSize.Height / 2.0) - (newRect.Height / 2))), mediaDrawingLineParams);
                            var item3 = new MediaDrawingLine(Guid.NewGuid(), new MediaPoint(0, (int)imageSize.Height), new MediaPoint(item2.End.X, (int)(imageSize.Height - item2.End.Y)), mediaDrawingLineParams);
                            var item4 = new MediaDrawingLine(Guid.NewGuid(), new MediaPoint((int)imageSize.Width, 0), new MediaPoint((int)(imageSize.Width - item2.End.X), item2.End.Y), mediaDrawingLineParams);
                            var item5 = new MediaDrawingLine(Guid.NewGuid(), new MediaPoint((int)imageSize.Width, (int)imageSize.Height), new MediaPoint(item4.End.X, item3.End.Y), mediaDrawingLineParams);
                            var list2 = documentArticleMediaImage.Drawings.ToList();
                            list2.Add(item);
                            list2.Add(item2);
                            list2.Add(item3);
                            list2.Add(item4);
                            list2.Add(item5);
                            ((DocumentArticleMediaImage)step.Media).Drawings = list2.ToArray();
                        }
                        catch (Exception)
                        {
                        }
                    }

                    var path = BuildMediaPath(articleAssetsMediaPath, step.Media, currentMediaIndex++);
                    var size = MediaImageRenderer.Render(step.Media as DocumentArticleMediaImage, path, _cancellationToken.Token, (int)_properties.ImageQuality, _properties.ImageScale);
                    media = new ExportArticleMediaImage(path, size.Width, size.Height);
                }
                else
                    throw new NotSupportedException("MediaType not supported - " + step.Media);

                // The dictionary is keyed by step id. A duplicate id keeps the last media rendered
                // for it.
                mediaCollection[step.Id] = media;
                TryCancel();
            }

            foreach (var step in article.Steps)
            {
                ExportArticleMedia media;
                // Steps without media get a null media entry.
                mediaCollection.TryGetValue(step.Id, out media);
                string sTitleClean;
                string sTitle = CleanupIfHtmlMarkup(step.Title, out sTitleClean);
                string sDescrClean;
                string sDescr = CleanupIfHtmlMarkup(step.Description, out sDescrClean);
                steps.Add(new ExportArticleStep(step.Id, new Tuple<string, string>(sTitle, sTitleClean), new Tuple<string, string>(sDescr, sDescrClean), media, step.SectionId));
            }

            TryCancel();

            return new ExportArticle(Guid.NewGuid(), article.Title, article.Description, new ExportAuthor(article.Author.Name), sections, steps.ToArray(), exportRoot, articleAssetsPath,
                                     articleAssetsMediaPath);
        }

        /// <summary>
        /// Returns simplified markup with a SPAN root and puts the element's text in cleanText.
        /// Input not starting with "&lt;html" is returned unchanged as both values. Empty bodies
        /// give empty strings for both. Unparsable input is logged and returned unchanged, with
        /// cleanText also holding the raw input.
        /// </summary>
        public static string CleanupIfHtmlMarkup(string html, out string cleanText)
        {
            cleanText = html;
            try
            {
                // A null html throws here and is caught below, so the result is null for both
                // values.
                if (!html.StartsWith("<html", StringComparison.InvariantCultureIgnoreCase))
                    return html;
                using (var stringReader = new StringReader(html))
                {
                    var sb = new StringBuilder(100);
                    using (var sw = new StringWriter(sb))
                    {
                        var xws = new XmlWriterSettings();
                        xws.OmitXmlDeclaration = true;
                        using (var xwriter = XmlWriter.Create(sw, xws))
                        {
                            var root = XDocument.Load(stringReader).Root; // html
                            var elements = root.Elements();
                            var firstDivElement = elements.FirstOrDefault(); // body
                            if (firstDivElement == null || !firstDivElement.HasElements || string.IsNullOrEmpty(firstDivElement.Value))
                                return cleanText = string.Empty;

                            XElement yourElement = null;
                            var containerDiv = firstDivElement.Elements().FirstOrDefault();
                            // When the body's first child is neither div nor p, yourElement stays
                            // null. The dereference below then throws, the exception is caught,
                            // and the raw html is returned.
                            if (Is(containerDiv, "div"))
                                yourElement = containerDiv;
                            else if (Is(containerDiv, "p"))
                                yourElement = firstDivElement;


                            if (!yourElement.HasElements)
                                return cleanText = string.Empty;

                            // At most two nested leading divs are unwrapped.
                            var firstTagElement = yourElement.Elements().First();
                            if (Is(firstTagElement, "div") )
                            {
                                yourElement = firstTagElement;
                                if (yourElement.HasElements)
                                {
                                    firstTagElement = yourElement.Elements().First();
                                    if (Is(firstTagElement, "div"))
                                    {
                                        yourElement = firstTagElement;
                                    }
                                }
                            }

                            if (!yourElement.HasElements)
                                return cleanText = string.Empty;
                            // A lone paragraph is unwrapped so the SPAN carries its content
                            // directly.
                            if (HasOnlyOneChildP(yourElement))
                            {
                                var child = yourElement.Elements().First();
                                if (!child.HasElements && string.IsNullOrEmpty(child.Value))
                                    return cleanText = string.Empty;
                                yourElement = child;
                            }

                            // Attributes are stripped and the element is renamed, which changes
                            // the parsed tree only; the input string is untouched.
                            yourElement.RemoveAttributes();
                            yourElement.Name = "SPAN";
                            yourElement.Save(xwriter);
                            cleanText = yourElement.Value;
                            xwriter.Flush();
                            return sb.ToString();

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                PDLog.Warn(ex);
                return html;
            }
        }

        protected static bool HasOnlyOneChildP(XElement element)
        {
            if (!element.HasElements || element.Elements().Count() != 1)
                return false;
            return Is(element.Elements().First(), "p");
        }

        protected static bool Is(XElement element, string nodeName)
        {
            if (element == null)
                return false;
            return element.Name.LocalName.Equals(nodeName, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// The "{manual}", "{chapter}" and "{article}" placeholders are replaced with titles
        /// normalised for folder names.
        /// </summary>
        protected string GetManualAssetsPath(string manualExportRoot, DocumentManual manual)
        {
            var manualAssetsPath =
                Path.Combine(manualExportRoot, _properties.ManualAssetsDirectoryFormat.Replace("{manual}", PathExtensions.NormalizeForFolderName(manual.Title)));
            return manualAssetsPath;
        }

        protected string GetChapterPath(string manualAssetsPath, DocumentManualChapter chapter)
        {
            var chapterPath = Path.Combine(manualAssetsPath,
                                           _properties.ChapterDirectoryFormat.Replace("{chapter}",
                                                                                      PathExtensions.NormalizeForFolderName(chapter.Title)));
            return chapterPath;
        }

        protected string GetArticlePath(string chapterPath, DocumentArticleReference article)
        {
            var path = Path.Combine(chapterPath,
                                    _properties.ArticleDirectoryFormat.Replace("{article}", PathExtensions.NormalizeForFolderName(article.Title)));
            return path;
        }

        protected string GetArticleAssetsPath(string articleExportRoot, DocumentArticle article)
        {
            var assetsPath = Path.Combine(articleExportRoot,
                                          _properties.ArticleAssetsDirectoryFormat.Replace("{article}", PathExtensions.NormalizeForFolderName(article.Title)));
            return assetsPath;
        }

        protected string GetArticleAssetsMediaPath(string articleAssetsPath, DocumentArticle article)
        {
            var path = Path.Combine(articleAssetsPath, _properties.ArticleMediaDirectoryFormat);
            return path;
        }
    }

    public class ExporterProperties
    {
        /// <summary>
        /// The constructor stores the scale without the 0..1 range check that the ImageScale setter
        /// applies.
        /// </summary>
        private double _imageScale;

        /// <summary>
        /// The defaults put images under "{article}_Assets/images", with no extra article folder
        /// and file names used as they are.
        /// </summary>
        public ExporterProperties()
            : this(ImageQuality.Best, 1.0, @"{manual}_Assets", @"{chapter}", @"", @"{article}_Assets", @"images", "{0}")
        {
        }

        public ExporterProperties(ImageQuality imageQuality, double imageScale, string manualAssetsDirectoryFormat, string chapterDirectoryFormat,
                                  string articleDirectoryFormat, string articleAssetsDirectoryFormat,
                                  string articleMediaDirectoryFormat, string assetsFileNameFormat, bool hasWatermark = false)
        {
            ImageQuality = imageQuality;
            _imageScale = imageScale;
            ManualAssetsDirectoryFormat = manualAssetsDirectoryFormat;
            ArticleAssetsDirectoryFormat = articleAssetsDirectoryFormat;
            ChapterDirectoryFormat = chapterDirectoryFormat;
            ArticleDirectoryFormat = articleDirectoryFormat;
            ArticleMediaDirectoryFormat = articleMediaDirectoryFormat;
            AssetsFileNameFormat = assetsFileNameFormat;
            HasWatermark = hasWatermark;
        }

        public ImageQuality ImageQuality { get; set; }

        public double ImageScale
        {
            get { return _imageScale; }
            set
            {
                if ((value < 0) || (value > 1))
                {
                    throw new InvalidOperationException("ImageScale should be from 0 to 1.");
                }
                _imageScale = value;
            }
        }

        public string ManualAssetsDirectoryFormat { get; set; }

        public string ChapterDirectoryFormat { get; set; }

        public string ArticleDirectoryFormat { get; set; }

        public string ArticleAssetsDirectoryFormat { get; set; }

        public string ArticleMediaDirectoryFormat { get; set; }

        public string AssetsFileNameFormat { get; set; }

        public bool HasWatermark { get; set; }
    }
}
