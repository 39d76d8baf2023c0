/*
 * Extension methods that turn export entities into the V1, V2 and V3 output models. Each article
 * mapping first builds output sections, then maps every step, resolving its section id and turning
 * its image file into a path. Finally, each section's Steps is filled with the steps whose section
 * has the same Id. V2 and V3 point steps at copies of the sections taken before any step lists are
 * set, and membership is still found by Id. The manual mapping runs the V3 article mapping per
 * chapter, chains articles across chapters, then attaches chapter and manual references.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Se7enRedLines;

namespace SOLVARIO.Outputs.Data
{
    public static class Mapper
    {
        /// <summary>
        /// Reads Author.Name directly, so the author must be set. BaseDirectory is copied unchanged
        /// into the result.
        /// </summary>
        public static OutputArticleV1 ToOutputV1(this ExportArticle article, OutputArticleV1MapOptions options)
        {
            var result = new OutputArticleV1
            {
                Title = article.Title,
                Author = article.Author.Name,
                Description = article.Description
            };

            // A null Sections array gives an empty list instead of failing.
            var sections = article.Sections != null
                ? article.Sections.Select(s => new OutputArticleV1Section
                {
                    Id = s.Id.ToString(),
                    Title = s.Title
                }).ToList()
                : new System.Collections.Generic.List<OutputArticleV1Section>();

            var steps = new System.Collections.Generic.List<OutputArticleV1Step>();

            foreach (var step in article.Steps)
            {
                var imagePath = string.Empty;
                // Only image media produce a path. Steps with other media or no media keep an
                // empty ImagePath.
                if (((ExportArticleMedia) step.Media) is ExportArticleMediaImage)
                {
                    ExportArticleMediaImage imageMedia = (ExportArticleMediaImage) ((ExportArticleMedia) step.Media);
                    var strPath = "";
                    // With a format set, only the file name is passed into it (for example,
                    // C:\out\media\a.png gives a.png). Without a format, the path is made relative
                    // to options.BaseDirectory.
                    if (options.ImagePathFormat != null)
                        strPath = options.ImagePathFormat.With(Path.GetFileName(imageMedia.FileName));
                    else
                        strPath = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(imageMedia.FileName, options.BaseDirectory,
                            options.BackslashInPath);

                    imagePath = strPath;

                    // Backslashes become forward slashes unless BackslashInPath is set, and this
                    // applies to the format result as well.
                    if (!options.BackslashInPath)
                    {
                        imagePath = imagePath.Replace("\\", "/");
                    }
                }

                // Sections are matched on the string form of the Guid, because V1 ids are strings.
                // Here steps point at the same section objects listed in the result, so sections
                // and steps refer to each other in a cycle.
                steps.Add(new OutputArticleV1Step {
                    Id = step.Id.ToString(),
                    Title = step.Title.Item2,
                    Description = step.Description.Item2,
                    ImagePath = imagePath,
                    Section = (step.SectionId != null) ? sections.FirstOrDefault(s => s.Id.Equals((step.SectionId.Value.ToString()))) : null
                });
            }

            // Each section collects its steps in their original order. A step whose section id
            // found no match ends up in no list.
            foreach (var section in sections)
            {
                section.Steps = steps.Where(s => s.Section != null && s.Section.Id == section.Id).ToArray();
            }

            result.Sections = sections.ToArray();
            result.Steps = steps.ToArray();
            result.BaseDirectory = options.BaseDirectory;

            return result;
        }

        /// <summary>
        /// Same shape as V1, but the image carries width and height, and the assets and media
        /// directories are made relative to the article root.
        /// </summary>
        public static OutputArticleV2 ToOutputV2(this ExportArticle article, OutputArticleV2MapOptions options)
        {
            var result = new OutputArticleV2
            {
                Title = article.Title,
                Author = article.Author.Name,
                Description = article.Description
            };

            var sections = article.Sections != null
                ? article.Sections.Select(s => new OutputArticleV2Section
                {
                    Id = s.Id.ToString(),
                    Title = s.Title
                }).ToList()
                : new System.Collections.Generic.List<OutputArticleV2Section>();

            // Steps link to these copies, so a step's Section is never the object that later
            // receives the Steps list.
            var tocSections = sections.Select(s => s.Copy()).ToList();

            var steps = new System.Collections.Generic.List<OutputArticleV2Step>();

            foreach (var step in article.Steps)
            {
                var imageMedia = ((ExportArticleMedia) step.Media) as ExportArticleMediaImage;
                var imagePath = string.Empty;
                if (imageMedia != null)
                {
                    // Unlike V1, the fallback path is relative to article.RootDir, and
                    // options.BaseDirectory is not read.
                    imagePath = options.ImagePathFormat != null
                        ? options.ImagePathFormat.With(System.IO.Path.GetFileName(imageMedia.FileName))
                        : SOLVARIO.Common.PathExtensions.GetRelativePathToDir(imageMedia.FileName, article.RootDir,
                            options.BackslashInPath);

                    if (!options.BackslashInPath)
                    {
                        imagePath = imagePath.Replace("\\", "/");
                    }
                }

                // Image stays null when there is no image media, where V1 uses an empty ImagePath
                // instead.
                steps.Add(new OutputArticleV2Step {
                    Id = step.Id.ToString(),
                    Title = step.Title.Item2,
                    Description = step.Description.Item2,
                    Image = imageMedia != null
                        ? new OutputArticleV2Image(imagePath,
                            (double) imageMedia.Width,
                            (double) imageMedia.Height)
                        : null,
                    Section = (step.SectionId != null) ? tocSections.FirstOrDefault(s => s.Id.Equals(step.SectionId.Value.ToString())) : null
                });
            }

            foreach (var section in sections)
            {
                section.Steps = steps.Where(s => s.Section != null && s.Section.Id == section.Id).ToArray();
            }

            result.Sections = sections.ToArray();
            result.Steps = steps.ToArray();
            result.RootDir = article.RootDir;
            // RootDir is kept as given, while the assets and media directories become relative to
            // it.
            result.AssetsDir = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(article.AssetsDir, article.RootDir);
            result.MediaDir = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(article.MediaDir, article.RootDir);

            return result;
        }

        /// <summary>
        /// Produces the V3 manual with chapters, a previous/next chain across all articles, and
        /// back-references from articles to their chapter and manual.
        /// </summary>
        public static OutputV3Manual ToOutputV3(this ExportManual manual,
            OutputV3ManualMapOptions manualMapOptions)
        {
            var chapters = new System.Collections.Generic.List<OutputV3ManualChapter>();
            // Kept outside the chapter loop, so the chain continues from the last article of one
            // chapter to the first of the next.
            OutputV3Article prevArticle = null;

            var articleMapOptions = new OutputV3ArticleMapOptions();

            foreach (var chapter in manual.Chapters)
            {
                // The lambda updates prevArticle, so it relies on ToArray running it at once and
                // in order. Deferring the query would break the chain.
                var articles = chapter.Articles.Select(a =>
                {
                    // When not splitting, each ExportArticle is changed in place to use the
                    // manual's root, which then governs its image, assets and media paths.
                    if (!manualMapOptions.Split)
                    {
                        a.RootDir = manual.RootDir;
                    }

                    var mapped = Mapper.ToOutputV3(a, articleMapOptions, manual.RootDir);

                    if (prevArticle != null)
                    {
                        // Links are set in both directions. The first article in the manual gets
                        // no PrevArticle, and the last gets no NextArticle.
                        mapped.PrevArticle = new OutputV3ArticleReference(prevArticle.Id, prevArticle.Title, prevArticle.Description, prevArticle.RelativePath);
                        prevArticle.NextArticle = new OutputV3ArticleReference(mapped.Id, mapped.Title, mapped.Description, mapped.RelativePath);
                    }

                    prevArticle = mapped;

                    return mapped;

                }).ToArray();

                var chapterDir = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(chapter.Path, manual.RootDir);

                var outputChapter = new OutputV3ManualChapter(
                    chapter.Id,
                    chapter.Title,
                    articles,
                    chapterDir,
                    null);

                // Chapter references can only be built once the output chapter exists, so they are
                // attached after its construction.
                foreach (var article in articles)
                {
                    article.Chapter = new OutputV3ChapterReference(outputChapter.Id, outputChapter.Title, outputChapter.RootDir);
                }

                chapters.Add(outputChapter);
            }

            var assetsDir = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(manual.AssetsDir, manual.RootDir);
            var outputManual = new OutputV3Manual(manual.Title, manual.Author.Name, manual.Description, chapters.ToArray(),
                null,
                manual.RootDir, assetsDir);

            // Set last because it needs the finished manual. Every chapter and each of its
            // articles receives this same reference instance.
            var manualReference = new OutputV3ManualReference(outputManual.Title, outputManual.RelativePath);
            foreach (var chapter in chapters)
            {
                chapter.Manual = manualReference;

                foreach(var article in chapter.Articles)
                {
                    article.Manual = manualReference;
                }
            }

            return outputManual;
        }

        /// <summary>
        /// When manualRootDir is given, the article's root is stored relative to it; otherwise
        /// RootDir is passed through unchanged.
        /// </summary>
        public static OutputV3Article ToOutputV3(this ExportArticle article, OutputV3ArticleMapOptions mapOptions, string manualRootDir = null)
        {
            var sections = article.Sections != null
                ? article.Sections.Select(s => new OutputV3ArticleSection(s.Id, s.Title)).ToList()
                : new System.Collections.Generic.List<OutputV3ArticleSection>();
            // As in V2, steps link to these copies, and membership is found by Id below.
            var tocSections = sections.Select(s => s.Copy()).ToList();

            var steps = new System.Collections.Generic.List<OutputV3ArticleStep>();

            foreach (var step in article.Steps)
            {
                var imageMedia = ((ExportArticleMedia) step.Media) as ExportArticleMediaImage;
                string imagePath = string.Empty;
                if (imageMedia != null)
                {
                    // Always relative to the article root. V3 has no format or backslash handling.
                    imagePath = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(imageMedia.FileName, article.RootDir);
                }

                // Compared as Guids here, not as strings as in V1 and V2.
                var section = step.SectionId.HasValue
                    ? tocSections.FirstOrDefault(s => s.Id == step.SectionId.Value)
                    : null;
                var image = imageMedia != null
                    ? new OutputV3ArticleImage(imagePath, imageMedia.Width, imageMedia.Height)
                    : null;

                // Both halves of each pair are passed, Item1 values before Item2 values.
                var outputStep = new OutputV3ArticleStep(
                    step.Id,
                    step.Title.Item1,
                    step.Description.Item1,
                    step.Title.Item2,
                    step.Description.Item2,
                    image,
                    section
                );

                steps.Add(outputStep);
            }

            foreach (var section in sections)
            {
                section.Steps = steps.Where(s => s.Section != null && s.Section.Id == section.Id).ToArray();
            }

            var assetsDir = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(article.AssetsDir, article.RootDir);
            var mediaDir = SOLVARIO.Common.PathExtensions.GetRelativePathToDir(article.MediaDir, article.RootDir);

            return new OutputV3Article(
                article.Id, 
                article.Title, 
                article.Author.Name, 
                article.Description, 
                sections.ToArray(),
                steps.ToArray(),
                null,
                manualRootDir != null ? SOLVARIO.Common.PathExtensions.GetRelativePathToDir(article.RootDir, manualRootDir) : article.RootDir,
                assetsDir,
                mediaDir);
        }
    }
}
