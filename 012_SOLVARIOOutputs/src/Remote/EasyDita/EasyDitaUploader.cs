/*
 * Publishes SOLVARIO output documents into an EasyDita repository through an IEasyDitaAPI
 * provider. DoDeployment picks a path by document type. For V2 and V3 articles, it makes sure the
 * target resource and asset folders exist, uploads step images in parallel, and rewrites image and
 * folder paths into repository-relative form. It then exports the document with an XSL template
 * and uploads the result. For a V3 manual, it creates a folder and resource per chapter and
 * article, wires prev/next links, publishes each article through the V3 article path, then exports
 * and uploads the manual. Provider calls are waited on synchronously and share the inherited
 * _cancellationToken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SOLVARIO.Common;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Local.Xml;
using SOLVARIO.Outputs.Engines;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class EasyDitaUploader : Deployer
    {
        private readonly EasyDitaUploaderProperties _properties;

        public EasyDitaUploader(EasyDitaUploaderProperties properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Dispatches on the runtime document type, and the configured template must match it.
        /// Articles cast Template to DitaArticleTemplate and manuals cast it to DitaManualTemplate,
        /// so a mismatched template throws InvalidCastException. Any other object, including other
        /// OutputDocumentBase types, ends at the NotSupportedException.
        /// </summary>
        protected override DeployResult DoDeployment(object data)
        {
            if (data is OutputDocumentBase)
            {
                OutputDocumentBase doc = data as OutputDocumentBase;

                RepositoryResource resource = _properties.Resource;
                RepositoryContainer assetsContainer = _properties.AssetsContainer;

                if (doc is OutputArticleV2)
                {
                    var template = (DitaArticleTemplate)_properties.Template;
                    return DeployV2Article(doc as OutputArticleV2, resource, assetsContainer, template.TemplatePath);
                }

                if (doc is OutputV3Article)
                {
                    var template = (DitaArticleTemplate)_properties.Template;
                    return DeployV3Article(doc as OutputV3Article, resource, assetsContainer, template.TemplatePath);
                }

                if (doc is OutputV3Manual)
                {
                    var template = (DitaManualTemplate)_properties.Template;
                    return DeployV3Manual(doc as OutputV3Manual, resource, assetsContainer, template);
                }
            }

            throw new NotSupportedException("Unsupported data type " + data.GetType());
        }

        /// <summary>
        /// The order of steps matters. The assets container and the document resource must exist
        /// before folders and images are created under them. Every image task must finish before
        /// paths are rewritten and the document exported, because each image continuation writes
        /// its repository path back into its step.
        /// </summary>
        private DeployResult DeployV2Article(OutputArticleV2 doc,
                                             RepositoryResource resource,
                                             RepositoryContainer assetsContainer,
                                             string templateFilePath)
        {
            IEasyDitaAPI provider = _properties.Provider;

            // Exists means the item has a server Id. An item without one is created, and the
            // returned object replaces the local reference.
            if (!assetsContainer.Exists)
            {
                assetsContainer = provider.CreateAsync(assetsContainer, _cancellationToken.Token).Result;
            }

            TryCancel();

            if (!resource.Exists)
            {
                resource = provider.CreateAsync(resource, _cancellationToken.Token).Result;
            }

            TryCancel();

            // The assets folder is built with force, so an existing folder for its last segment is
            // deleted and recreated empty. The media folder is reused when present.
            RepositoryContainer docAssetsContainer = BuildDirectoryTreeAsync(assetsContainer, doc.AssetsDir.GetDirectoryStructure(), true).Result;
            RepositoryContainer docMediaContainer = BuildDirectoryTreeAsync(assetsContainer, doc.MediaDir.GetDirectoryStructure()).Result;

            var imagePusherTasks = new Dictionary<string, Task>();

            // Captured before doc.RootDir is changed below, so image continuations still read
            // files from the local root.
            string imageRootDir = doc.RootDir;

            foreach (OutputArticleV2Step step1 in doc.Steps.Where(s => s.Image != null))
            {
                string[] localImageDirStructure = step1.Image.ImagePath.GetDirectoryStructure();
                // Keeps the folder segments and drops the last one, which becomes the image
                // resource's name. The folders are built under assetsContainer, not under the
                // document's assets folder.
                string[] destImageDirStructureToCreate = localImageDirStructure.Except(new[] { localImageDirStructure.Last() }).ToArray();

                // Create repository container
                RepositoryContainer docImageContainer = BuildDirectoryTreeAsync(assetsContainer, destImageDirStructureToCreate).Result;

                // Local copy so each continuation captures its own step.
                OutputArticleV2Step step = step1; 

                // Creates the image resource, then in a continuation uploads the local file's
                // bytes. It then stores the image path relative to the document resource, with
                // forward slashes. If creation fails, t.Result rethrows inside the continuation
                // and the fault surfaces from Task.WaitAll.
                Task<RepositoryResource> imgPusher = provider.CreateAsync(new RepositoryResource(localImageDirStructure.Last(), "image/jpeg", docImageContainer), _cancellationToken.Token)
                                                                .ContinueWith(t =>
                                                                {
                                                                    RepositoryResource imageResource = t.Result;
                                                                    provider.UploadAsync(imageResource, File.ReadAllBytes(Path.Combine(imageRootDir, step.Image.ImagePath)), _cancellationToken.Token).Wait(_cancellationToken.Token);

                                                                    step.Image.ImagePath = imageResource.GetPathRelativeTo(resource);
                                                                    step.Image.ImagePath = step.Image.ImagePath.Replace("\\", "/");
                                                                    return imageResource; 
                                                                });

                // Keyed by step Id, so Dictionary.Add throws ArgumentException if two steps with
                // images share an Id.
                imagePusherTasks.Add(step1.Id, imgPusher);
                TryCancel();
            }

            // Task.WaitAll below throws AggregateException if any image task faulted, and
            // OperationCanceledException if the token is cancelled.
            TryCancel();

            // Wait for images to be uploaded
            Task.WaitAll(imagePusherTasks.Values.ToArray(), _cancellationToken.Token);
            TryCancel();

            // Fix paths for JSON transform
            string originalRootDir = doc.RootDir;
            // Switches the document from local to repository terms. RootDir becomes the path of
            // the folder holding the resource, and the assets and media folders become relative to
            // that folder, so the exported text refers to repository locations.
            doc.RootDir = resource.Parent.Path;
            doc.AssetsDir = docAssetsContainer.GetPathRelativeTo(resource.Parent);
            doc.MediaDir = docMediaContainer.GetPathRelativeTo(resource.Parent);

            // With no RelativeFileSystemPath, nothing is exported or uploaded, but the view URI is
            // still returned.
            if (!String.IsNullOrEmpty(doc.RelativeFileSystemPath))
            {
                // The export is written to the local file system under the original root, read
                // back and uploaded as the resource's content.
                string fullPathToDocument = Path.Combine(originalRootDir, doc.RelativeFileSystemPath);
                var exporter = new XslExportEngine(templateFilePath);
                exporter.Do(doc, fullPathToDocument);
                TryCancel();

                string json = File.ReadAllText(fullPathToDocument);
                provider.UploadAsync(resource, json, _cancellationToken.Token).Wait(_cancellationToken.Token);
            }

            return new DeployResult(BuildResourceViewUri(resource));
        }

        /// <summary>
        /// Follows the V2 article flow, with Guid-keyed steps and RelativePath on images. rootDir
        /// is passed only by the manual path. When it is set, images load from rootDir combined
        /// with doc.RootDir, and the export is written under rootDir instead of the document's own
        /// root.
        /// </summary>
        private DeployResult DeployV3Article(OutputV3Article doc,
                                             RepositoryResource resource,
                                             RepositoryContainer assetsContainer,
                                             string templateFilePath,
                                             string rootDir = null)
        {
            IEasyDitaAPI provider = _properties.Provider;

            if (!assetsContainer.Exists)
            {
                assetsContainer = provider.CreateAsync(assetsContainer, _cancellationToken.Token).Result;
            }

            TryCancel();

            if (!resource.Exists)
            {
                resource = provider.CreateAsync(resource, _cancellationToken.Token).Result;
            }

            TryCancel();

            RepositoryContainer docAssetsContainer = BuildDirectoryTreeAsync(assetsContainer, doc.AssetsDir.GetDirectoryStructure(), true).Result;
            RepositoryContainer docMediaContainer = BuildDirectoryTreeAsync(assetsContainer, doc.MediaDir.GetDirectoryStructure()).Result;

            var imagePusherTasks = new Dictionary<Guid, Task>();

            // Example: rootDir out and doc.RootDir art1 read images under out\art1. Path.Combine
            // returns doc.RootDir alone if it is rooted.
            string imageRootDir = rootDir != null ? Path.Combine(rootDir, doc.RootDir) : doc.RootDir;

            foreach (OutputV3ArticleStep step1 in doc.Steps.Where(s => s.Image != null))
            {
                string[] localImageDirStructure = step1.Image.RelativePath.GetDirectoryStructure();
                string[] destImageDirStructureToCreate = localImageDirStructure.Except(new[] { localImageDirStructure.Last() }).ToArray();

                // Create repository container
                RepositoryContainer docImageContainer = BuildDirectoryTreeAsync(assetsContainer, destImageDirStructureToCreate).Result;

                OutputV3ArticleStep step = step1; 

                Task<RepositoryResource> imgPusher = provider.CreateAsync(new RepositoryResource(localImageDirStructure.Last(), "image/jpeg", docImageContainer), _cancellationToken.Token)
                                                                .ContinueWith(t =>
                                                                {
                                                                    RepositoryResource imageResource = t.Result;
                                                                    provider.UploadAsync(imageResource, File.ReadAllBytes(Path.Combine(imageRootDir, step.Image.RelativePath)), _cancellationToken.Token).Wait(_cancellationToken.Token);

                                                                    // As in the V2 path, backslashes are turned into
                                                                    // forward slashes here.
                                                                    step.Image.RelativePath = imageResource.GetPathRelativeTo(resource);
                                                                    step.Image.RelativePath = step.Image.RelativePath.Replace("\\", "/");

                                                                    return imageResource; 
                                                                });

                imagePusherTasks.Add(step1.Id, imgPusher);
                TryCancel();
            }

            TryCancel();

            // Wait for images to be uploaded
            Task.WaitAll(imagePusherTasks.Values.ToArray(), _cancellationToken.Token);
            TryCancel();

            // Fix paths for JSON transform
            string originalRootDir = doc.RootDir;
            doc.RootDir = resource.Parent.Path;
            doc.AssetsDir = docAssetsContainer.GetPathRelativeTo(resource.Parent);
            doc.MediaDir = docMediaContainer.GetPathRelativeTo(resource.Parent);

            if (!String.IsNullOrEmpty(doc.RelativeFileSystemPath))
            {
                string fullPathToDocument = rootDir != null ? Path.Combine(rootDir, doc.RelativeFileSystemPath) : Path.Combine(originalRootDir, doc.RelativeFileSystemPath);
                var exporter = new XslExportEngine(templateFilePath);
                exporter.Do(doc, fullPathToDocument);
                TryCancel();

                string json = File.ReadAllText(fullPathToDocument);
                provider.UploadAsync(resource, json, _cancellationToken.Token).Wait(_cancellationToken.Token);
            }

            return new DeployResult(BuildResourceViewUri(resource));
        }

        /// <summary>
        /// Runs in phases that give article RelativePath values and prev/next links a different
        /// meaning each time. First, paths are relative to the chapter resource for the chapter
        /// export. Next, neighbour paths are relative to each article for the article export.
        /// Finally, paths are relative to the manual resource for the manual export. Chapter and
        /// article Ids share one resources dictionary, so a repeated Id makes Dictionary.Add throw.
        /// </summary>
        private DeployResult DeployV3Manual(OutputV3Manual doc,
                                            RepositoryResource resource,
                                            RepositoryContainer assetsContainer,
                                            DitaManualTemplate template)
        {
            IEasyDitaAPI provider = _properties.Provider;

            if (!assetsContainer.Exists)
            {
                assetsContainer = provider.CreateAsync(assetsContainer, _cancellationToken.Token).Result;
            }

            if (!resource.Exists)
            {
                resource = provider.CreateAsync(resource, _cancellationToken.Token).Result;
            }

            // The assets folder is force-rebuilt and then deleted, so the manual proceeds without
            // it. Chapter folders are made directly under assetsContainer.
            RepositoryContainer docAssetsContainer = BuildDirectoryTreeAsync(assetsContainer, doc.AssetsDir.GetDirectoryStructure(), true).Result;
            provider.DeleteAsync(docAssetsContainer, _cancellationToken.Token).Wait(_cancellationToken.Token);

            var resources = new Dictionary<Guid, RepositoryResource>();
            var containers = new Dictionary<Guid, RepositoryContainer>();
            // Tracks the previous article across all chapters, not per chapter, so links run
            // through the whole manual.
            OutputV3Article articleChain = null;

            foreach (OutputV3ManualChapter chapter in doc.Chapters)
            {
                // Build container
                string[] chapterDirs = chapter.RootDir.GetDirectoryStructure().ToArray();
                // Only the last folder segment is made unique, checked recursively against the
                // locally held Children of assetsContainer. For example, a taken Setup becomes
                // Setup_1 when that name is free.
                chapterDirs[chapterDirs.Length - 1] = GetUniqueName(chapterDirs.Last(), assetsContainer, null);
                RepositoryContainer chapterDC = BuildDirectoryTreeAsync(assetsContainer, chapterDirs).Result;

                containers.Add(chapter.Id, chapterDC);

                // Create resource
                RepositoryResource chapterResource = null;

                // A chapter without a RelativeFileSystemPath gets no resource, so its articles'
                // paths are taken relative to the manual resource instead.
                if (!String.IsNullOrEmpty(chapter.RelativeFileSystemPath))
                {
                    // The title becomes the file name. .dita is added when it has no extension,
                    // and a _n suffix goes before the extension when the name is taken.
                    string fn = EasyDitaHelper.ToValidName(chapter.Title);

                    if (!Path.HasExtension(fn))
                    {
                        fn += ".dita";
                    }

                    fn = GetUniqueName(fn, chapterDC, null, true);

                    chapterResource = new RepositoryResource(fn, "application/xml", chapterDC);
                    chapterResource = provider.CreateAsync(chapterResource, _cancellationToken.Token).Result;

                    resources.Add(chapter.Id, chapterResource);
                }

                // Create resource for each article
                foreach (OutputV3Article article in chapter.Articles)
                {
                    string fn = EasyDitaHelper.ToValidName(article.Title);

                    if (!Path.HasExtension(fn))
                    {
                        fn += ".dita";
                    }

                    fn = GetUniqueName(fn, chapterDC, null, true);

                    var articleResource = new RepositoryResource(fn, "application/xml", chapterDC);
                    articleResource = provider.CreateAsync(articleResource, _cancellationToken.Token).Result;

                    resources.Add(article.Id, articleResource);

                    // This chapter-relative path is what the chapter export below sees.
                    article.RelativePath = articleResource.GetPathRelativeTo(chapterResource ?? resource);

                    // Reset prev / next relations where needed
                    if (article.PrevArticle != null && articleChain != null)
                    {
                        article.PrevArticle.RelativePath = null;
                    }

                    if (articleChain != null)
                    {
                        articleChain.NextArticle.RelativePath = null;
                    }

                    articleChain = article;
                }
            }

            // Without a chapter template, chapter resources stay created but get no content, and
            // chapter RelativePath is not set.
            if (template.Chapter != null)
            {
                // Create chapters
                foreach (OutputV3ManualChapter chapter in doc.Chapters)
                {
                    if (!String.IsNullOrEmpty(chapter.RelativeFileSystemPath))
                    {
                        RepositoryResource chapterResource = resources[chapter.Id];
                        string chapterPath = Path.Combine(doc.RootDir, chapter.RelativeFileSystemPath);
                        var chapterExporter = new XslExportEngine(template.Chapter.TemplatePath);

                        chapterExporter.Do(chapter, chapterPath);
                        TryCancel();

                        string chapterJson = File.ReadAllText(chapterPath);
                        provider.UploadAsync(chapterResource, chapterJson, _cancellationToken.Token).Wait(_cancellationToken.Token);
                        // After upload, the chapter's link is relative to the manual resource,
                        // ready for the manual export.
                        chapter.RelativePath = chapterResource.GetPathRelativeTo(resource);
                    }
                }
            }

            // Value adjusment for chapters' articles
            OutputV3Article prev = null;

            // Sets each article's links relative to its own resource, as the article export needs,
            // and clears its own RelativePath. For articles A then B, B's PrevArticle points from
            // B's resource to A's, and A's NextArticle points from A's resource to B's.
            foreach (OutputV3ManualChapter chapter in doc.Chapters)
            {
                foreach (OutputV3Article article in chapter.Articles)
                {
                    RepositoryResource articleResource = resources[article.Id];
                    article.RelativePath = null;

                    if (prev != null)
                    {
                        RepositoryResource prevResource = resources[prev.Id];
                        if (article.PrevArticle != null)
                        {
                            article.PrevArticle.RelativePath = prevResource.GetPathRelativeTo(articleResource);
                        }

                        prev.NextArticle.RelativePath = articleResource.GetPathRelativeTo(prevResource);
                    }

                    prev = article;
                }
            }

            TryCancel();

            // Publish articles
            foreach (OutputV3ManualChapter chapter in doc.Chapters)
            {
                foreach (OutputV3Article article in chapter.Articles)
                {
                    RepositoryResource articleResource = resources[article.Id];

                    // Each article is published with its resource's folder as assets container, so
                    // its images and asset folders go inside the chapter folder. Passing
                    // doc.RootDir makes its local files resolve under the manual's root.
                    DeployV3Article(article, articleResource, articleResource.Parent, template.Article.TemplatePath, doc.RootDir);
                }
            }

            TryCancel();

            // Adjust articles to valid repository relations
            prev = null;

            // Rewrites links relative to the manual resource for the manual export. Each article
            // gets its manual-relative path, and neighbours copy each other's path.
            foreach (OutputV3ManualChapter chapter in doc.Chapters)
            {
                foreach (OutputV3Article article in chapter.Articles)
                {
                    RepositoryResource articleResource = resources[article.Id];
                    article.RelativePath = articleResource.GetPathRelativeTo(resource);

                    if (article.PrevArticle != null && prev != null)
                    {
                        article.PrevArticle.RelativePath = prev.RelativePath;
                    }

                    if (prev != null)
                    {
                        prev.NextArticle.RelativePath = article.RelativePath;
                    }

                    prev = article;
                }
            }

            TryCancel();

            // Publish manual
            string path = Path.Combine(doc.RootDir, doc.RelativeFileSystemPath);
            // The manual is exported to doc.RootDir plus its RelativeFileSystemPath. That path
            // must be non-null here, because Path.Combine throws on null.
            var manualExporter = new XslExportEngine(template.Manual.TemplatePath);
            manualExporter.Do(doc, path);
            TryCancel();

            string json = File.ReadAllText(path);
            provider.UploadAsync(resource, json, _cancellationToken.Token).Wait(_cancellationToken.Token);

            return new DeployResult(BuildResourceViewUri(resource));
        }

        /// <summary>
        /// Ensures the given structure of folders exist in the assets directory.
        /// </summary>
        /// <param name="parent">Parent container to build the structure under.</param>
        /// <param name="dirStructure">Directory structure, descending</param>
        /// <param name="force">Force refresh</param>
        private Task<RepositoryContainer> BuildDirectoryTreeAsync(RepositoryContainer parent, string[] dirStructure, bool force = false)
        {
            // Make sure naming is valid
            dirStructure = dirStructure.Select(EasyDitaHelper.ToValidName).ToArray();

            // Walks the segments on a background task, descending from parent. Each level first
            // checks the locally held child containers. It asks the provider only when none are
            // cached and nothing has been created yet in this walk, since a folder just created
            // has no content to fetch. A missing folder is created. With force, the folder for the
            // last segment is deleted and recreated. Returns the deepest container, or parent
            // itself when the structure is empty.
            return Task.Factory.StartNew(() =>
                {
                    bool newcontents = false;

                    foreach (string dir in dirStructure)
                    {
                        // Look for a folder container with the specified name
                        IEasyDitaAPI provider = _properties.Provider;

                        IEnumerable<RepositoryContainer> contents = parent.Children.OfType<RepositoryContainer>();

                        if (!contents.Any() && !newcontents)
                        {
                            contents = provider.GetContentAsync(parent, _cancellationToken.Token).Result.OfType<RepositoryContainer>();
                        }

                        RepositoryContainer respository = contents.FirstOrDefault(p => p.Name == dir);

                        // If it's the repository and forcing to refresh is set - delete it
                        if (force && respository != null && dir == dirStructure.Last())
                        {
                            provider.DeleteAsync(respository, _cancellationToken.Token).Wait(_cancellationToken.Token);
                            respository = null;
                        }

                        // if Missing target node - create a container for it
                        if (respository == null)
                        {
                            respository = provider.CreateAsync(new RepositoryContainer(dir, parent), _cancellationToken.Token).Result;
                            newcontents = true;
                        }

                        parent = respository;
                    }

                    return parent;
                }, _cancellationToken.Token);
        }

        /// <summary>
        /// Suffix format appended to a base name, where {0} receives the index.
        /// </summary>
        private static string numberPattern = "_{0}";

        /// <summary>
        /// Returns name unchanged when FindItem finds nothing in space. Otherwise it appends _n,
        /// keeping any extension last when lookForExtension is set; without that flag the suffix
        /// goes after the whole name. It doubles n until a free name appears, then binary searches
        /// between the last taken and first free index. Example: with intro.dita and intro_1.dita
        /// to intro_5.dita taken, 2 and 4 are taken and 8 is free; guess 6 is free and 5 is taken,
        /// so it returns intro_6.dita.
        /// </summary>
        private string GetUniqueName(string name, RepositoryContainer space, RepositoryItem exclude, bool lookForExtension = false)
        {
            if (space.FindItem(name, exclude) == null)
            {
                return name;
            }

            // Calc file extension if need to
            string extension = null;

            if (lookForExtension && Path.HasExtension(name))
            {
                extension = Path.GetExtension(name);
                name = Path.GetFileNameWithoutExtension(name);
            }

            // Check basic extension
            string pattern = name + numberPattern;
            string first = String.Format(pattern, 1);

            if (lookForExtension && extension != null)
            {
                first = Path.ChangeExtension(first, extension);
            }

            if (first == pattern)
            {
                throw new ArgumentException("The pattern must include an index place-holder", "pattern");
            }

            if (space.FindItem(first, exclude) == null)
            {
                return first;
            }

            // Find minimum here that exceeds the value
            int min = 1;
            int max = 2;
            string test = String.Format(pattern, max);

            if (lookForExtension && extension != null)
            {
                test = Path.ChangeExtension(test, extension);
            }

            while (space.FindItem(test, exclude) != null)
            {
                min = max;
                max *= 2;
                test = String.Format(pattern, max);

                if (lookForExtension && extension != null)
                {
                    test = Path.ChangeExtension(test, extension);
                }
            }

            // Optimize by binary searching between the two values
            while (max != min + 1)
            {
                int guess = (max + min) / 2;
                string guessName = String.Format(pattern, guess);

                if (lookForExtension && extension != null)
                {
                    guessName = Path.ChangeExtension(guessName, extension);
                }

                if (space.FindItem(guessName, exclude) != null)
                {
                    min = guess;
                }
                else
                {
                    max = guess; 
                }
            }

            test = String.Format(pattern, max);

            if (lookForExtension && extension != null)
            {
                test = Path.ChangeExtension(test, extension);
            }

            return test;
        }

        /// <summary>
        /// Keeps only the host of the account's endpoint and returns an http URI to the map-editor
        /// fragment on that host.
        /// </summary>
        protected Uri BuildResourceViewUri(RepositoryResource resource)
        {
            string huborg = new Uri(_properties.Account.Endpoint).Host;

            var uri = new Uri(String.Format("http://{0}/#map-editor", huborg));
            return uri;
        }
    }
}
