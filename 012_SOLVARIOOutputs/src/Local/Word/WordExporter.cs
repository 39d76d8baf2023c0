/*
 * Fills a Word template with an exported article or manual and writes the result to the configured
 * output path. DoExport builds the export model, copies the template file into the export folder,
 * and picks a builder by export mode and template version. Each builder opens that copy and cuts
 * the marked layout blocks out of the body with ExtractTemplatePartsV1 or ExtractTemplatePartsV3.
 * It then fills the placeholders left in place and appends filled layout blocks for each chapter,
 * article, section and step, as the template version has them, to the end of the body. TryCancel
 * runs between the stages, and the filled file is finally copied over the output path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Local.Word;
using Se7enRedLines;
using Document = DocumentFormat.OpenXml.Wordprocessing.Document;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Packaging;
using Table = DocumentFormat.OpenXml.Wordprocessing.Table;

namespace SOLVARIO.Outputs.Local.Word
{
    public class WordExporter : DocumentExporter
    {
        /// <summary>
        /// Kept as the Word-specific type, alongside the value passed to the base constructor, so
        /// Template and OutputFilePath can be read without a cast.
        /// </summary>
        private readonly WordExporterProperties _properties;

        public WordExporter(DocumentBase document, WordExporterProperties properties)
            : base(document, properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Runs the whole export on the calling thread. TryCancel is checked after the model is
        /// built, after the template is copied, and once more before the output file is written.
        /// </summary>
        protected override ExportResult DoExport()
        {
            // Result blocks until the model is ready; a failure during the build surfaces here as
            // an AggregateException wrapping the original error.
            ExportDocumentBase buildResult = BuildExportModelAsync().Result;

            TryCancel();

            string newFilepath;
            // Mode decides both which template type _properties.Template must be and which model
            // type buildResult is cast to; a mismatch throws InvalidCastException.
            if (Mode == DocumentExportMode.Article)
            {
                WordArticleTemplate wordTemplateConfig = (WordArticleTemplate)_properties.Template;

                // Edits happen on a copy in the export folder that keeps the template's file name.
                // File.Copy without overwrite throws IOException if a file with that name is
                // already there, so an existing file is never replaced by this step.
                newFilepath = Path.Combine(_exportFolderPath, Path.GetFileName(wordTemplateConfig.TemplatePath));
                File.Copy(wordTemplateConfig.TemplatePath, newFilepath);

                TryCancel();

                // Versions 1.0 and 2.0 share the V1 layout markers. Version equality is exact: a
                // template reporting 3.0.0 has Build 0 while new Version(3, 0) has Build -1, so
                // the two are not equal and the export ends in NotSupportedException.
                if (wordTemplateConfig.Version == new Version(1, 0) || wordTemplateConfig.Version == new Version(2, 0))
                {
                    CreateArticleV1Doc(newFilepath, wordTemplateConfig, (ExportArticle)buildResult);
                }
                else if (wordTemplateConfig.Version == new Version(3, 0))
                {
                    CreateArticleV3Doc(newFilepath, wordTemplateConfig, (ExportArticle)buildResult);
                }
                else
                {
                    throw new NotSupportedException("Unsupporter template version");
                }
            }
            else if (Mode == DocumentExportMode.Manual)
            {
                WordManualTemplate wordTemplateConfig = (WordManualTemplate)_properties.Template;

                newFilepath = Path.Combine(_exportFolderPath, Path.GetFileName(wordTemplateConfig.TemplatePath));
                File.Copy(wordTemplateConfig.TemplatePath, newFilepath);

                TryCancel();

                // Manual templates are accepted only in the V3 layout, which has its own blocks
                // for chapters and articles.
                if (wordTemplateConfig.Version == new Version(3, 0))
                {
                    CreateV3ManualDoc(newFilepath, wordTemplateConfig, (ExportManual)buildResult);
                }
                else
                {
                    throw new NotSupportedException("Unsupporter template version");
                }
            }
            else
            {
                // Any other mode is rejected before any file is copied.
                throw new NotSupportedException("Unsupporter word template type");
            }

            // Last cancel point before the output file is overwritten.
            TryCancel();

            // move file from temp folder to dest folder
            File.Copy(newFilepath, _properties.OutputFilePath, true);

            // create result
            return new WordExportResult(_properties.OutputFilePath);
        }

        /// <summary>
        /// Builds a V1 article in place. The layout blocks are cut out first, and the document
        /// properties are filled where they stand. Each section then appends its start block, one
        /// slide block per step and its end block to the end of the body, so the generated content
        /// follows whatever template content remains.
        /// </summary>
        public void CreateArticleV1Doc(String filepath, WordArticleTemplate config, ExportArticle exportDoc)
        {
            // Opened for editing; with the SDK's default AutoSave the changes are written to the
            // file when the using block disposes the package.
            using (var doc = WordprocessingDocument.Open(filepath, true))
            {
                // Every image in this document goes through this appender, which is given the
                // template's maximum image width and height.
                WordImageAppender wordImageAppender = new WordImageAppender(doc, new System.Drawing.SizeF((float)config.Image.MaxWidth, (float)config.Image.MaxHeight));

                // get content plate holders
                TemplatedPartsV1 templatedParts = ExtractTemplatePartsV1(doc);

                // feed template with properties
                templatedParts.DocAuthor.FeedContent("{DocumentAuthor}", exportDoc.Author.Name);
                templatedParts.DocAbstract.FeedContent("{DocumentDescription}", exportDoc.Description);
                templatedParts.DocTitle.FeedContent("{DocumentTitle}", exportDoc.Title);

                // With no sections, a single section with Guid.Empty and an empty title is used.
                // All steps then still render, under one section block whose {SectionTitle} is
                // empty.
                ExportArticleSection[] sections = (exportDoc.Sections.Length == 0) ? new ExportArticleSection[] { new ExportArticleSection(Guid.Empty, string.Empty) } : exportDoc.Sections;

                foreach (var docSection in sections)
                {
                    // A part is requested from CreateTemplateCopy for every section and that part
                    // is filled. templatedParts.SectionStart itself is not filled, because every
                    // section uses it.
                    TemplatePart docSectionStart = templatedParts.SectionStart.CreateTemplateCopy();
                    docSectionStart.FeedContent("{SectionTitle}", docSection.Title);

                    //Add Template slide to Output document
                    docSectionStart.AppendToDoc(doc.MainDocumentPart.Document.Body);

                    IEnumerable<ExportArticleStep> sectionSlides;
                    // A real section Id selects the steps whose SectionId matches; Guid.Empty
                    // selects every step. Example: with sections a and b plus a third section
                    // whose Id is Guid.Empty, the third one lists all steps again.
                    if (!docSection.Id.Equals(Guid.Empty))
                        sectionSlides = exportDoc.Steps.Where(s => s.SectionId.Value.Equals(docSection.Id));
                    else
                        sectionSlides = exportDoc.Steps;

                    foreach (ExportArticleStep docSlide in sectionSlides)
                    {
                        TemplatePart docSlideStart = templatedParts.Slide.CreateTemplateCopy();
                        // Item1 of the title and description tuples is the text fed to the
                        // placeholders.
                        docSlideStart.FeedContent("{SlideTitle}", docSlide.Title.Item1);
                        docSlideStart.FeedContent("{SlideDescription}", docSlide.Description.Item1);
                        // The image branch runs only if the slide block still contains
                        // {SlideImage} after the title and description are filled.
                        if (docSlideStart.InnerText.Contains("{SlideImage}"))
                        {
                            if (docSlide.Media == null)
                            {
                                docSlideStart.RemovePlaceholderElement("{SlideImage}");
                            }
                            else
                            {
                                ExportArticleMediaImage image = docSlide.Media as ExportArticleMediaImage;

                                // The appender gets the image's own width and height; its single
                                // returned element is fed in for {SlideImage}.
                                OpenXmlElement i = wordImageAppender.Process(image.FileName, new System.Drawing.SizeF((float)image.Width, (float)image.Height));

                                docSlideStart.FeedContent("{SlideImage}", new OpenXmlElement[] { i });
                            }
                        }

                        // Appending to the end of the body keeps the output in the order the loops
                        // visit it: section start, its slides, then section end.
                        docSlideStart.AppendToDoc(doc.MainDocumentPart.Document.Body);

                    }

                    // The section end block can also show {SectionTitle}.
                    TemplatePart docSectionEnd = templatedParts.SectionEnd.CreateTemplateCopy();
                    docSectionEnd.FeedContent("{SectionTitle}", docSection.Title);
                    docSectionEnd.AppendToDoc(doc.MainDocumentPart.Document.Body);
                }
            }
        }

        /// <summary>
        /// Builds a standalone V3 article. Article title, author and description are filled where
        /// they stand in the template. The same three pairs go to RenderArticleV3, so section and
        /// step blocks can repeat them.
        /// </summary>
        public void CreateArticleV3Doc(String filepath, WordArticleTemplate config, ExportArticle exportDoc)
        {
            using (var doc = WordprocessingDocument.Open(filepath, true))
            {
                // Built before the parts are extracted, with the same template maximum size as in
                // the V1 builder.
                WordImageAppender wordImageAppender = new WordImageAppender(doc, new System.Drawing.SizeF((float)config.Image.MaxWidth, (float)config.Image.MaxHeight));

                KeyValuePair<string, string>[] articleContent = new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("{ArticleTitle}", exportDoc.Title),
                    new KeyValuePair<string, string>("{ArticleAuthor}", exportDoc.Author.Name),
                    new KeyValuePair<string, string>("{ArticleDescription}", exportDoc.Description),
                };

                // get content plate holders
                TemplatedPartsV3 templatedParts = ExtractTemplatePartsV3(doc);

                // feed template with properties
                templatedParts.ArticleAuthor.FeedContent("{ArticleAuthor}", exportDoc.Author.Name);
                templatedParts.ArticleDescription.FeedContent("{ArticleDescription}", exportDoc.Description);
                templatedParts.ArticleTitle.FeedContent("{ArticleTitle}", exportDoc.Title);

                Body documentBody = doc.MainDocumentPart.Document.Body;

                RenderArticleV3(exportDoc, templatedParts, documentBody, wordImageAppender, articleContent);
            }
        }

        /// <summary>
        /// Builds a V3 manual, filling the manual properties where they stand. Each chapter then
        /// appends its start block. For each of its articles it adds an article start block, the
        /// article's sections and steps via RenderArticleV3, and an article end block. The
        /// chapter's end block comes last.
        /// </summary>
        public void CreateV3ManualDoc(String filepath, WordManualTemplate config, ExportManual exportDoc)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(filepath, true))
            {
                WordImageAppender wordImageAppender = new WordImageAppender(doc, new System.Drawing.SizeF((float)config.Image.MaxWidth, (float)config.Image.MaxHeight));

                // get content plate holders
                TemplatedPartsV3 templatedParts = ExtractTemplatePartsV3(doc);

                // Manual-level values that every block below a chapter can use; chapter, article,
                // section and step values are added to them as the walk goes deeper.
                Dictionary<string, string> contentMap = new Dictionary<string, string>
                {
                    { "{ManualAuthor}", exportDoc.Author.Name },
                    { "{ManualDescription}", exportDoc.Description },
                    { "{ManualTitle}", exportDoc.Title }
                };

                // feed template with properties
                templatedParts.ManualAuthor.FeedContent("{ManualAuthor}", exportDoc.Author.Name);
                templatedParts.ManualDescription.FeedContent("{ManualDescription}", exportDoc.Description);
                templatedParts.ManualTitle.FeedContent("{ManualTitle}", exportDoc.Title);

                Body documentBody = doc.MainDocumentPart.Document.Body;

                foreach (var manualChapter in exportDoc.Chapters)
                {
                    // Concat then ToArray builds a new array for each chapter, so chapter pairs
                    // never reach the shared contentMap. The array is not checked for duplicate
                    // keys, and the manual keys come first. Example: chapter Intro yields four
                    // pairs, the three manual ones and {ChapterTitle}=Intro.
                    var manualContentMap = contentMap.Concat(new KeyValuePair<string, string>[]
                    {
                        new KeyValuePair<string, string>("{ChapterTitle}", manualChapter.Title)
                    }).ToArray();

                    // A part is requested from CreateTemplateCopy for every chapter and filled.
                    // templatedParts.ChapterStart itself is not filled, because every chapter uses
                    // it.
                    var chapterStart = templatedParts.ChapterStart.CreateTemplateCopy();
                    chapterStart.FeedContent(manualContentMap);

                    //Add Template slide to Output document
                    chapterStart.AppendToDoc(documentBody);

                    foreach (var manualArticle in manualChapter.Articles)
                    {
                        // Article pairs are added to the chapter pairs, giving seven in all. The
                        // article block and everything RenderArticleV3 emits for it can therefore
                        // use manual, chapter and article placeholders.
                        var articleContent = manualContentMap.Concat(new KeyValuePair<string, string>[]
                        {
                            new KeyValuePair<string, string>("{ArticleTitle}", manualArticle.Title),
                            new KeyValuePair<string, string>("{ArticleAuthor}", manualArticle.Author.Name),
                            new KeyValuePair<string, string>("{ArticleDescription}", manualArticle.Description),
                        }).ToArray();

                        TemplatePart articleStart = templatedParts.ArticleStart.CreateTemplateCopy();

                        articleStart.FeedContent(articleContent);

                        //Add Template slide to Output document
                        articleStart.AppendToDoc(documentBody);

                        // The article's sections and steps land between its start and end blocks
                        // because all of them are appended to the same body in call order.
                        RenderArticleV3(manualArticle, templatedParts, documentBody, wordImageAppender, articleContent);

                        // The end block is fed the same seven pairs as the start block.
                        TemplatePart articleEnd = templatedParts.ArticleEnd.CreateTemplateCopy();

                        articleEnd.FeedContent(articleContent);

                        //Add Template slide to Output document
                        articleEnd.AppendToDoc(documentBody);

                    }

                    // Appended only after every article of the chapter; a chapter with no articles
                    // gets its start block directly followed by its end block.
                    var chapterEnd = templatedParts.ChapterEnd.CreateTemplateCopy();

                    chapterEnd.FeedContent(manualContentMap);

                    //Add Template slide to Output document
                    chapterEnd.AppendToDoc(documentBody);

                }
            }
        }

        /// <summary>
        /// Appends one article's sections and steps to the body. With no sections, it uses one
        /// section with Guid.Empty that takes every step. Each level adds to the incoming pairs, so
        /// a step block sees the caller's pairs plus {SectionTitle}, {StepTitle} and
        /// {StepDescription}.
        /// </summary>
        private static void RenderArticleV3(ExportArticle exportDoc, TemplatedPartsV3 templatedParts, Body documentBody, WordImageAppender wordImageAppender, KeyValuePair<string, string>[] contentMap)
        {
            // Example: an article with zero sections and three steps produces one section start
            // block with an empty {SectionTitle}, three step blocks and one section end block.
            ExportArticleSection[] sections = (exportDoc.Sections.Length == 0) ? new ExportArticleSection[] { new ExportArticleSection(Guid.Empty, string.Empty) } : exportDoc.Sections;

            foreach (var section in sections)
            {
                // Adds {SectionTitle} to the incoming pairs; inside a manual this gives eight
                // pairs: three for the manual, one for the chapter, three for the article and one
                // for the section.
                KeyValuePair<string, string>[] sectionContent = contentMap.Concat(new KeyValuePair<string, string>[]
                {
                    new KeyValuePair<string, string>("{SectionTitle}", section.Title)
                }).ToArray();

                TemplatePart docSectionStart = templatedParts.SectionStart.CreateTemplateCopy();
                docSectionStart.FeedContent(sectionContent);

                //Add Template slide to Output document
                docSectionStart.AppendToDoc(documentBody);

                IEnumerable<ExportArticleStep> sectionSlides;
                // Steps are matched by SectionId for real sections; a section whose Id is
                // Guid.Empty receives every step of the article.
                if (!section.Id.Equals(Guid.Empty))
                {
                    sectionSlides = exportDoc.Steps
                                             .Where(s => s.SectionId.Value.Equals(section.Id));
                }
                else
                {
                    sectionSlides = exportDoc.Steps;
                }

                foreach (var step in sectionSlides)
                {
                    // Example: for step Cut in section Prep of a standalone article, stepContent
                    // holds six pairs. These are the three article ones, {SectionTitle}=Prep,
                    // {StepTitle}=Cut and {StepDescription}.
                    KeyValuePair<string, string>[] stepContent = sectionContent.Concat(new KeyValuePair<string, string>[]
                    {
                        new KeyValuePair<string, string>("{StepTitle}", step.Title.Item1),
                        new KeyValuePair<string, string>("{StepDescription}", step.Description.Item1),
                    }).ToArray();

                    // Step blocks come from the part collected between {StartStepLayout} and
                    // {EndStepLayout}, which the parser stores as Slide.
                    TemplatePart docStepStart = templatedParts.Slide.CreateTemplateCopy();

                    docStepStart.FeedContent(stepContent);

                    // Checked after the text pairs are fed, so {StepImage} is looked for only in
                    // what remains of the block.
                    if (docStepStart.InnerText.Contains("{StepImage}"))
                    {
                        if (step.Media == null)
                        {
                            docStepStart.RemovePlaceholderElement("{StepImage}");
                        }
                        else
                        {
                            ExportArticleMediaImage image = step.Media as ExportArticleMediaImage;

                            // The appender already holds the template's maximum size; the image's
                            // own width and height are passed here.
                            OpenXmlElement i = wordImageAppender.Process(image.FileName, new System.Drawing.SizeF((float)image.Width, (float)image.Height));

                            docStepStart.FeedContent("{StepImage}", new OpenXmlElement[] { i });
                        }
                    }
                    //Add Template slide to Output document
                    docStepStart.AppendToDoc(documentBody);
                }

                // The section end block receives the same pairs as the section start block.
                TemplatePart docSectionEnd = templatedParts.SectionEnd.CreateTemplateCopy();
                docSectionEnd.FeedContent(sectionContent);
                docSectionEnd.AppendToDoc(documentBody);
            }
        }

        /// <summary>
        /// Extract template parts from word document.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private TemplatedPartsV1 ExtractTemplatePartsV1(WordprocessingDocument doc)
        {
            // return value
            TemplatedPartsV1 templatedParts = new TemplatedPartsV1();
            // Walks the body's top-level elements once as a state machine. {StartSectionLayout}
            // begins the section start block, {StartSlideLayout} the slide block, {EndSlideLayout}
            // the section end block, and {EndSectionLayout} returns to plain content. Marker
            // elements and all elements inside a block are removed from the body; elements outside
            // blocks stay.
            var flag = TemplaParserStatusV1.None;
            // Only direct children of the body are visited. A marker is found through the
            // InnerText of the whole paragraph or table holding it, so a table with a marker in
            // one cell counts as a marker element and is removed whole.
            var body = doc.MainDocumentPart.Document.Body.Elements<OpenXmlCompositeElement>();

            // Removal waits until the loop has finished, so the lazy walk over the body's children
            // is not changed while it runs.
            List<OpenXmlCompositeElement> partsToDelete = new List<OpenXmlCompositeElement>();

            foreach (var element in body)
            {
                // extract default content place holders

                // check if the element includes properties content control
                if (element.InnerText.Contains("{DocumentTitle}"))
                    templatedParts.DocTitle.Parts.Add(element);
                // These checks use string.Contains(string), which is ordinal and case-sensitive,
                // unlike the V3 parser.
                if (element.InnerText.Contains("{DocumentAuthor}"))
                    templatedParts.DocAuthor.Parts.Add(element);
                if (element.InnerText.Contains("{DocumentDescription}"))
                    templatedParts.DocAbstract.Parts.Add(element);

                // The property checks above run apart from this marker chain, so an element inside
                // a block that holds {DocumentTitle} is both fed at the top level and removed with
                // its block. Within the else-if chain, an element holding two markers counts only
                // as the first one checked.
                if (element.InnerText.Contains("{StartSectionLayout}"))
                {
                    flag = TemplaParserStatusV1.SectionStart;
                    partsToDelete.Add(element);

                }
                else if (element.InnerText.Contains("{StartSlideLayout}"))
                {
                    flag = TemplaParserStatusV1.Slide;
                    partsToDelete.Add(element);

                }
                else if (element.InnerText.Contains("{EndSlideLayout}"))
                {
                    // {EndSlideLayout} closes the slide block and at once opens the section end
                    // block, which has no start marker of its own.
                    flag = TemplaParserStatusV1.SectionEnd;
                    partsToDelete.Add(element);

                }
                else if (element.InnerText.Contains("{EndSectionLayout}"))
                {
                    // Back to plain content: the elements that follow stay in the body until the
                    // next start marker.
                    flag = TemplaParserStatusV1.None;

                    partsToDelete.Add(element);

                }
                else
                {
                    // In state None no case matches, so the element is kept in the body.
                    switch (flag)
                    {
                        case TemplaParserStatusV1.SectionStart:
                            partsToDelete.Add(element);
                            templatedParts.SectionStart.Parts.Add(element);
                            break;
                        case TemplaParserStatusV1.Slide:
                            partsToDelete.Add(element);
                            templatedParts.Slide.Parts.Add(element);
                            break;
                        case TemplaParserStatusV1.SectionEnd:
                            partsToDelete.Add(element);
                            templatedParts.SectionEnd.Parts.Add(element);
                            break;
                    }
                }
            }
            if (partsToDelete.Count > 0)
            {
                foreach (var part in partsToDelete)
                {
                    doc.MainDocumentPart.Document.Body.RemoveChild(part);
                }
            }

            // return
            return templatedParts;
        }

        /// <summary>
        /// Extract template parts from word document.
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private TemplatedPartsV3 ExtractTemplatePartsV3(WordprocessingDocument doc)
        {
            // Runs the same single-pass state machine with eight markers. Each Start marker opens
            // the next nested block, and each End marker opens the closing block of the level
            // above. The states run chapter start, article start, section start, step, section
            // end, article end and chapter end, then plain content.
            TemplatedPartsV3 templatedParts = new TemplatedPartsV3(doc.MainDocumentPart);
            var flag = TemplaParserStatusV3.None;
            var body = doc.MainDocumentPart.Document.Body.Elements<OpenXmlCompositeElement>();

            List<OpenXmlCompositeElement> partsToDelete = new List<OpenXmlCompositeElement>();

            foreach (var element in body)
            {
                // extract default content place holders

                // check if the element includes properties content control
                if (element.InnerText.Contains("{ManualTitle}", StringComparison.InvariantCultureIgnoreCase))
                    templatedParts.ManualTitle.Parts.Add(element);

                // Matching here ignores case under the invariant culture, so {manualauthor} in the
                // template is found as well; the marker checks below match the same way.
                if (element.InnerText.Contains("{ManualAuthor}", StringComparison.InvariantCultureIgnoreCase))
                    templatedParts.ManualAuthor.Parts.Add(element);

                if (element.InnerText.Contains("{ManualDescription}", StringComparison.InvariantCultureIgnoreCase))
                    templatedParts.ManualDescription.Parts.Add(element);

                // Article properties are collected in both modes, but CreateV3ManualDoc feeds only
                // the manual ones at the top level.
                if (element.InnerText.Contains("{ArticleTitle}", StringComparison.InvariantCultureIgnoreCase))
                    templatedParts.ArticleTitle.Parts.Add(element);

                if (element.InnerText.Contains("{ArticleAuthor}", StringComparison.InvariantCultureIgnoreCase))
                    templatedParts.ArticleAuthor.Parts.Add(element);

                if (element.InnerText.Contains("{ArticleDescription}", StringComparison.InvariantCultureIgnoreCase))
                    templatedParts.ArticleDescription.Parts.Add(element);

                if (element.InnerText.Contains("{StartChapterLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    flag = TemplaParserStatusV3.ChapterStart;
                    partsToDelete.Add(element);
                }
                else if (element.InnerText.Contains("{StartArticleLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    flag = TemplaParserStatusV3.ArticleStart;
                    partsToDelete.Add(element);
                }
                else if (element.InnerText.Contains("{StartSectionLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    flag = TemplaParserStatusV3.SectionStart;
                    partsToDelete.Add(element);
                }
                else if (element.InnerText.Contains("{StartStepLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    flag = TemplaParserStatusV3.Slide;
                    partsToDelete.Add(element);
                }
                else if (element.InnerText.Contains("{EndStepLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    // {EndStepLayout} opens the section end block, because the step block sits
                    // inside the section.
                    flag = TemplaParserStatusV3.SectionEnd;
                    partsToDelete.Add(element);
                }
                else if (element.InnerText.Contains("{EndSectionLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    // {EndSectionLayout} opens the article end block, and {EndArticleLayout} below
                    // opens the chapter end block, mirroring the start markers.
                    flag = TemplaParserStatusV3.ArticleEnd;
                    partsToDelete.Add(element);
                }
                else if (element.InnerText.Contains("{EndArticleLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    flag = TemplaParserStatusV3.ChapterEnd;
                    partsToDelete.Add(element);
                }
                else if (element.InnerText.Contains("{EndChapterLayout}", StringComparison.InvariantCultureIgnoreCase))
                {
                    flag = TemplaParserStatusV3.None;
                    partsToDelete.Add(element);
                }
                else
                {
                    // Elements before the first marker or after {EndChapterLayout} match no case
                    // and stay in the body.
                    switch (flag)
                    {
                        case TemplaParserStatusV3.ChapterStart:
                            partsToDelete.Add(element);
                            templatedParts.ChapterStart.Parts.Add(element);
                            break;
                        case TemplaParserStatusV3.ArticleStart:
                            partsToDelete.Add(element);
                            templatedParts.ArticleStart.Parts.Add(element);
                            break;
                        case TemplaParserStatusV3.SectionStart:
                            partsToDelete.Add(element);
                            templatedParts.SectionStart.Parts.Add(element);
                            break;
                        case TemplaParserStatusV3.SectionEnd:
                            partsToDelete.Add(element);
                            templatedParts.SectionEnd.Parts.Add(element);
                            break;
                        case TemplaParserStatusV3.Slide:
                            partsToDelete.Add(element);
                            templatedParts.Slide.Parts.Add(element);
                            break;
                        case TemplaParserStatusV3.ArticleEnd:
                            partsToDelete.Add(element);
                            templatedParts.ArticleEnd.Parts.Add(element);
                            break;
                        case TemplaParserStatusV3.ChapterEnd:
                            partsToDelete.Add(element);
                            templatedParts.ChapterEnd.Parts.Add(element);
                            break;
                    }
                }
            }
            if (partsToDelete.Count > 0)
            {
                foreach (var part in partsToDelete)
                {
                    doc.MainDocumentPart.Document.Body.RemoveChild(part);
                }
            }

            // return
            return templatedParts;
        }
    }
}
