using System;
using System.IO;
using System.Linq;
using SOLVARIO.Common.Data;
using SOLVARIO.Common.Data.Template;
using SOLVARIO.Outputs.Data;
using SOLVARIO.Outputs.Engines;
using SOLVARIO.Outputs.Remote.Wordpress.Models;

namespace SOLVARIO.Outputs.Remote.Wordpress
{
    /// <summary>
    /// Setters are protected, so only subclasses can change these after construction.
    /// </summary>
    public class WordPressUploaderProperties
    {
        public WordPressUploaderProperties(WordPressAccount account, WordPressClient provider, Post post, IWordPressTemplate template)
        {
            Account = account;
            Provider = provider;
            Post = post;
            Template = template;
        }

        public WordPressAccount Account { get; protected set; }
        public WordPressClient Provider { get; protected set; }
        public Post Post { get; protected set; }
        public IWordPressTemplate Template { get; protected set; }
    }

    /// <summary>
    /// Publishes a version 3 article into the chosen post: step images go to the media library and the
    /// XSL-rendered page becomes the post's content. A manual puts its chapters and articles into new
    /// child posts and its index into the chosen post.
    /// </summary>
    public class WordPressUploader : Deployer
    {
        private readonly WordPressUploaderProperties _properties;

        public WordPressUploader(WordPressUploaderProperties properties)
        {
            _properties = properties;
        }

        /// <summary>
        /// Only version 3 articles and manuals are accepted, and Template must match the kind
        /// (WordPressArticleTemplate or WordPressManualTemplate) or the cast throws
        /// InvalidCastException.
        /// </summary>
        protected override DeployResult DoDeployment(object data)
        {
            var post = _properties.Post;

            if (data is OutputV3Article)
                DeployArticle((OutputV3Article)data, post.Id, ((WordPressArticleTemplate)_properties.Template).TemplatePath);
            else if (data is OutputV3Manual)
                DeployManual((OutputV3Manual)data, post, (WordPressManualTemplate)_properties.Template);
            else
                throw new NotSupportedException("Not supported output document version");

            // The post is read back after deployment to get its current link; post.Id must parse
            // as an int or this throws FormatException.
            return new DeployResult(new Uri(_properties.Provider.GetPost(int.Parse(post.Id)).Link));
        }

        /// <summary>
        /// When rootDir is given, doc.RootDir is taken relative to it; a manual's articles are
        /// deployed that way.
        /// </summary>
        private void DeployArticle(OutputV3Article doc, string postId, string templatePath, string rootDir = null)
        {
            var provider = _properties.Provider;
            var docRootDir = (rootDir != null) ? Path.Combine(rootDir, doc.RootDir) : doc.RootDir;

            foreach (var step in doc.Steps.Where(s => s.Image != null))
            {
                var filePath = Path.Combine(docRootDir, step.Image.RelativePath);
                // Only a ".png" extension, in any case, is sent as PNG; every other extension goes
                // as JPEG.
                var type = Path.GetExtension(filePath).Equals(".png", StringComparison.OrdinalIgnoreCase) ? "image/png" : "image/jpeg";

                // The rendered page points at the uploaded copy.
                step.Image.RelativePath = provider.UploadFile(Path.GetFileName(filePath), type, File.ReadAllBytes(filePath), postId);

                // Checked after each image, so a cancel stops between uploads; images already
                // uploaded stay in the media library.
                TryCancel();
            }

            // An article without a file path still gets its images uploaded, but its post content
            // is left untouched.
            if (!string.IsNullOrEmpty(doc.RelativeFileSystemPath))
                UploadContent(doc, postId, templatePath, Path.Combine(rootDir ?? doc.RootDir, doc.RelativeFileSystemPath));
        }

        /// <summary>
        /// Renders with the XSL template into filePath, then replaces the post content with that
        /// file's text; the edit Post sets only Content.
        /// </summary>
        private void UploadContent(object doc, string postId, string templatePath, string filePath)
        {
            new XslExportEngine(templatePath).Do(doc, filePath);
            TryCancel();
            _properties.Provider.EditPost(int.Parse(postId), new Post { Content = File.ReadAllText(filePath) });
        }

        /// <summary>
        /// New posts take the type and status of the post they go under.
        /// </summary>
        private Post CreateChild(string title, Post parent)
        {
            var provider = _properties.Provider;
            // Created with empty content; UploadContent fills it once all links are known.
            var child = new Post { Title = title, ParentId = parent.Id, Type = parent.Type, Status = parent.Status, Content = string.Empty };
            // NewPost returns the new id as a string; the post is read back to get its Link.
            return provider.GetPost(int.Parse(provider.NewPost(child)));
        }

        private void DeployManual(OutputV3Manual doc, Post post, WordPressManualTemplate template)
        {
            foreach (var chapter in doc.Chapters)
            {
                Post chapterPost = null;

                // A chapter gets its own post only when it has a file; otherwise its articles go
                // directly under the chosen post.
                if (!string.IsNullOrEmpty(chapter.RelativeFileSystemPath))
                {
                    chapterPost = CreateChild(chapter.Title, post);
                    chapter.RelativePath = chapterPost.Link;
                }

                // All article posts of a chapter are created before any content is rendered, so
                // every neighbour's address is known. Articles without a file get a null entry and
                // no post.
                var articlePosts = chapter.Articles.Select(a => string.IsNullOrEmpty(a.RelativeFileSystemPath) ? null : CreateChild(a.Title, chapterPost ?? post)).ToArray();

                // Links between neighbours are rewritten to the new posts' addresses.
                OutputV3Article prevArticle = null;
                for (int i = 0; i < chapter.Articles.Length; i++)
                {
                    var article = chapter.Articles[i];
                    if (articlePosts[i] != null)
                    {
                        article.RelativePath = articlePosts[i].Link;

                        // The first article's PrevArticle is never rewritten because prevArticle
                        // is still null; links only connect articles within one chapter.
                        if (article.PrevArticle != null && prevArticle != null)
                            article.PrevArticle.RelativePath = prevArticle.RelativePath;

                        if (prevArticle != null && prevArticle.NextArticle != null)
                            prevArticle.NextArticle.RelativePath = article.RelativePath;
                    }

                    // Advances even past articles without a post, whose RelativePath stays
                    // unchanged.
                    prevArticle = article;
                }

                TryCancel();

                for (int i = 0; i < chapter.Articles.Length; i++)
                {
                    if (articlePosts[i] == null)
                        continue;

                    var article = chapter.Articles[i];
                    // RootDir is prefixed with the manual's root for DeployArticle and restored
                    // afterwards; if DeployArticle throws, the prefixed value remains.
                    var originalRootDir = article.RootDir;
                    article.RootDir = Path.Combine(doc.RootDir, article.RootDir);

                    DeployArticle(article, articlePosts[i].Id, template.Article.TemplatePath, doc.RootDir);

                    article.RootDir = originalRootDir;
                }

                // The chapter page is rendered after its articles, so it uses their rewritten
                // RelativePath values.
                if (chapterPost != null)
                    UploadContent(chapter, chapterPost.Id, template.Chapter.TemplatePath, Path.Combine(doc.RootDir, chapter.RelativeFileSystemPath));
            }

            // The manual's index is rendered last, after every chapter and article link has been
            // rewritten.
            UploadContent(doc, post.Id, template.Manual.TemplatePath, Path.Combine(doc.RootDir, doc.RelativeFileSystemPath));
        }
    }
}
