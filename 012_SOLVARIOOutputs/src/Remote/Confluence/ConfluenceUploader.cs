/*
 * Publishes an exported document to Confluence through an IConfluenceProvider, dispatching on the
 * document type. An article becomes a single page with its step images as attachments. A manual
 * replaces the target page's child pages with one page per chapter and per article, orders and
 * renders them, and finally renders the manual index into the target page itself. XSL templates
 * write files under the document root, which are read back and uploaded. TryCancel runs between
 * stages, and each provider call blocks on the shared cancellation token.
 */
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Engines;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Local.Xml;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SOLVARIO.Outputs.Remote.Confluence
{
    /// <summary>
    /// Inputs for one upload: account, provider, target page and a template whose concrete type
    /// must match the document type.
    /// </summary>
    public class ConfluenceUploaderProperties
    {
        public ConfluenceUploaderProperties(ConfluenceAccount account, IConfluenceProvider provider, ConfluencePage page, IConfluenceTemplate template)
        {
            Account = account;
            Provider = provider;
            Page = page;
            Template = template;
        }

        public ConfluenceAccount Account { get; protected set; }

        public IConfluenceProvider Provider { get; protected set; }

        public ConfluencePage Page { get; protected set; }

        public IConfluenceTemplate Template { get; protected set; }
    }

    public class ConfluenceUploader : Deployer
    {
        private readonly ConfluenceUploaderProperties _properties;

        public ConfluenceUploader(ConfluenceUploaderProperties properties)
        {
            _properties = properties;
        }

        protected override DeployResult DoDeployment(object data)
        {
            var doc = data;
            var page = _properties.Page;

            if (doc is OutputV3Article)
            {
                // The template is cast to the type matching the document, so an article needs a
                // ConfluenceArticleTemplate and a manual a ConfluenceManualTemplate. A mismatch
                // throws InvalidCastException.
                var template = (ConfluenceArticleTemplate)_properties.Template;

                return DeployV3Article((OutputV3Article)doc, page, template.TemplatePath);
            }
            else if (doc is OutputV3Manual)
            {
                var template = (ConfluenceManualTemplate)_properties.Template;

                return DeployV3Manual((OutputV3Manual)doc, page, template);
            }

            throw new NotSupportedException("Not supported output document version");
        }

        private DeployResult DeployV3Article(OutputV3Article doc, ConfluencePage page, string templatePath, string rootDir = null)
        {
            var provider = _properties.Provider;

            var attachements = new List<ConfluenceAttachement>();

            // When rootDir is given, the article's own root is resolved under it; DeployV3Manual
            // passes the manual root this way.
            var docRootDir = (rootDir != null) ?  Path.Combine(rootDir, doc.RootDir) : doc.RootDir;
            foreach (var step in doc.Steps.Where(s => s.Image != null))
            {
                var filePath = Path.Combine(docRootDir, step.Image.RelativePath);
                
                // Every step image is read fully into memory and attached with a fixed JPEG MIME
                // type.
                var data = File.ReadAllBytes(filePath);

                attachements.Add(new ConfluenceAttachement(Path.GetFileName(filePath), page, data, "image/jpeg"));

                // The image path is cut to the bare file name after reading, so the page rendered
                // below refers to the attachment by name. This must happen before the XSL export.
                step.Image.RelativePath = Path.GetFileName(filePath);

                TryCancel();
            }

            // Without a relative file path nothing is uploaded, yet the page Uri is still
            // returned.
            if (!string.IsNullOrEmpty(doc.RelativeFileSystemPath))
            {
                // The rendered file goes under rootDir or the article root, not under docRootDir.
                var filePath = Path.Combine(rootDir ?? doc.RootDir, doc.RelativeFileSystemPath);

                var exportEngine = new XslExportEngine(templatePath);
                exportEngine.Do(doc, filePath);

                TryCancel();

                var docContent = File.ReadAllText(filePath);

                provider.UploadAsync(page, docContent, attachements.ToArray(), _cancellationToken.Token).Wait(_cancellationToken.Token);
            }

            return new DeployResult(page.Uri);
        }

        private DeployResult DeployV3Manual(OutputV3Manual doc, ConfluencePage page, ConfluenceManualTemplate template)
        {
            var provider = _properties.Provider;

            // Unique titles are searched in the tree under this space, so the target page must sit
            // below a space.
            var space = page.GetSpace();

            // Maps chapter and article ids to their new pages for reordering and rendering. A
            // repeated id makes Add throw.
            var pageTable = new Dictionary<Guid, ConfluencePage>();

            //delete all child pages
            foreach (var child in page.Children.OfType<ConfluencePage>())
            {
                provider.DeleteAsync(child, true, true, _cancellationToken.Token).Wait(_cancellationToken.Token);
            }

            foreach (var chapter in doc.Chapters)
            {
                ConfluencePage chapterDestPage = null;

                // A chapter gets its own page only when it has a file path; otherwise its articles
                // go directly under the target page.
                if (!string.IsNullOrEmpty(chapter.RelativeFileSystemPath))
                {
                    var pageName = chapter.Title;

                    pageName = GetUniqueName(pageName, space, null);

                    chapterDestPage = new ConfluencePage(pageName, page);

                    provider.CreateAsync(chapterDestPage, _cancellationToken.Token).Wait(_cancellationToken.Token);

                    pageTable.Add(chapter.Id, chapterDestPage);
                    // The title is replaced by the unique page name so links rendered later match
                    // the created page.
                    chapter.Title = pageName;
                }


                OutputV3Article prevArticle = null;

                foreach (var step in chapter.Articles)
                {
                    if (!string.IsNullOrEmpty(step.RelativeFileSystemPath))
                    {
                        var articleDestPage = chapterDestPage ?? page;

                        var pageName = step.Title;

                        pageName = GetUniqueName(pageName, space, null);

                        var destPage = new ConfluencePage(pageName, articleDestPage);

                        provider.CreateAsync(destPage, _cancellationToken.Token).Wait(_cancellationToken.Token);

                        pageTable.Add(step.Id, destPage);

                        //temp changes

                        step.Title = pageName;
                        // The article's relative path becomes its page name, and the neighbouring
                        // articles' link paths are updated to page names too. prevArticle also
                        // tracks entries without a file path.
                        step.RelativePath = destPage.Name;

                        if (step.PrevArticle != null && prevArticle != null)
                        {
                            step.PrevArticle.RelativePath = prevArticle.RelativePath;
                        }

                        if (prevArticle != null)
                        {
                            prevArticle.NextArticle.RelativePath = step.RelativePath;
                        }
                    }

                    prevArticle = step;
                }

                //reorder
                for (int i = 1; i < chapter.Articles.Length; i++)
                {
                    // The page of Articles[i] is moved below that of Articles[i-1], so the pages
                    // end up in array order. Pairs where either entry has no page are skipped.
                    var curSubling = chapter.Articles[i - 1];
                    var prevSubling = chapter.Articles[i];

                    if (pageTable.ContainsKey(curSubling.Id) && pageTable.ContainsKey(prevSubling.Id))
                    {
                        provider.MovePageAsync(pageTable[prevSubling.Id], pageTable[curSubling.Id], ConfluencePagePosition.Below, _cancellationToken.Token).Wait(_cancellationToken.Token);
                    }
                }

                TryCancel();

                //render articles

                foreach (var step in chapter.Articles)
                {
                    if (!string.IsNullOrEmpty(step.RelativeFileSystemPath))
                    {
                        var originalRelativePath = step.RootDir; //HACK: XslExportEngine uses false path to _files folder and images
                        // RootDir is rebased onto the manual root only for this call and restored
                        // afterwards, because the article renderer resolves images and output from
                        // it.
                        step.RootDir = Path.Combine(doc.RootDir, step.RootDir);

                        DeployV3Article(step, pageTable[step.Id], template.Article.TemplatePath, doc.RootDir);

                        step.RootDir = originalRelativePath;
                    }
                }

                TryCancel();

                // The chapter page is rendered after its articles so the chapter template sees
                // their final titles and paths. It carries no attachments.
                if (chapterDestPage != null)
                {
                    var filePath = Path.Combine(doc.RootDir, chapter.RelativeFileSystemPath);

                    var exportEngine = new XslExportEngine(template.Chapter.TemplatePath);
                    exportEngine.Do(chapter, filePath);

                    TryCancel();

                    var chapterContent = File.ReadAllText(filePath);

                    provider.UploadAsync(chapterDestPage, chapterContent, new ConfluenceAttachement[0], _cancellationToken.Token).Wait(_cancellationToken.Token);

                    // Set after upload so the manual index rendered below links to the chapter
                    // page.
                    chapter.RelativePath = chapterDestPage.Name;
                }
            }

            //reorder

            for (int i = 1; i < doc.Chapters.Length; i++)
            {
                // Same pairwise ordering as for articles, applied to the chapter pages.
                var curSubling = doc.Chapters[i - 1];
                var prevSubling = doc.Chapters[i];

                if (pageTable.ContainsKey(curSubling.Id) && pageTable.ContainsKey(prevSubling.Id))
                {
                    provider.MovePageAsync(pageTable[prevSubling.Id], pageTable[curSubling.Id], ConfluencePagePosition.Below, _cancellationToken.Token).Wait(_cancellationToken.Token);
                }
            }

            TryCancel();

            //create main index
            var mainFilePath = Path.Combine(doc.RootDir, doc.RelativeFileSystemPath);

            // The index is rendered last, once every chapter and article carries its final title
            // and path, and is uploaded into the target page itself.
            var mainExportEngine = new XslExportEngine(template.Manual.TemplatePath);
            mainExportEngine.Do(doc, mainFilePath);

            TryCancel();

            var mainDocContent = File.ReadAllText(mainFilePath);

            provider.UploadAsync(page, mainDocContent, new ConfluenceAttachement[0], _cancellationToken.Token).Wait(_cancellationToken.Token);
            
            return new DeployResult(page.Uri);
        }

        private string GetUniqueName(string name, ConfluenceItem space, ConfluenceItem exclude)
        {
            // Returns name if no item under the space has it. Otherwise it doubles n while "name
            // (n)" is taken, then binary-searches between the last taken and first free n. E.g.
            // with X, X (1), X (2) and X (3) taken: 2 is taken, so l=2, r=4; 4 is free; m=3 is
            // taken, so l=3; now r=l+1, giving X (4). The result is the lowest free n only when
            // taken numbers run contiguously from 1.
            if (space.FindItem(name, exclude) == null) return name;

            // This title is taken - do it the hard way: try adding " (n)" then increment n until we find the hole

            string newName = name + string.Format(numberPattern, 1);

            if (newName == name + numberPattern)  throw new ArgumentException("The pattern must include an index place-holder", "numberPattern");
            if (space.FindItem(newName, exclude) == null) return newName;

            // Invariant: index l is taken and r is the candidate; the loops end with r free and r
            // = l + 1.
            int l = 1, r = 2;
            for (; space.FindItem(name + string.Format(numberPattern, r), exclude) != null; r *= 2) l = r;
            while (r != l + 1)
            {
                int m = (r + l) / 2;
                if (space.FindItem(name + string.Format(numberPattern, m), exclude) != null) l = m;
                else r = m;
            }

            return name + string.Format(numberPattern, r);
        }

        private static string numberPattern = " ({0})";

    }
}
