/*
 * Defines the export-side building blocks: article sections, article steps, and a manual made of
 * chapters that each hold full articles and a directory path. A step links to a section only
 * through an optional section id, which the mappers resolve against the article's Sections. Step
 * titles and descriptions are pairs of strings. The V1 and V2 mappings read only the second item,
 * while V3 passes both.
 */
using System;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Data
{
    public class ExportArticleSection
    {
        public ExportArticleSection(Guid id, string title)
        {
            Id = id;
            Title = title;
        }

        public Guid Id { get; set; }

        public string Title { get; set; }
    }

    public class ExportArticleStep
    {
        public ExportArticleStep(Guid id, Tuple<string, string> title, Tuple<string, string> description, ExportArticleMedia media, Guid? sectionId)
        {
            Id = id;
            Title = title;
            Description = description;
            Media = media;
            SectionId = sectionId;
        }

        public Guid Id { get; set; }

        /// <summary>
        /// ToOutputV3 passes Item1 and Item2 as two separate title values. V1 and V2 keep only
        /// Item2.
        /// </summary>
        public Tuple<string, string> Title { get; set; }

        public Tuple<string, string> Description { get; set; }

        public ExportArticleMedia Media { get; set; }

        /// <summary>
        /// Null means the step belongs to no section. An id that matches no section also leaves the
        /// mapped step without one.
        /// </summary>
        public Guid? SectionId { get; set; }
    }

    public class ExportManual : ExportDocumentBase
    {
        public ExportManual(string title, string description, ExportAuthor author,
            ExportManualChapter[] chapters, string rootDir, string assetsDir)
        {
            Title = title;
            Description = description;
            Author = author;
            Chapters = chapters;
            RootDir = rootDir;
            AssetsDir = assetsDir;
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public ExportAuthor Author { get; set; }

        public ExportManualChapter[] Chapters { get; set; }

        /// <summary>
        /// The manual mapping copies this into every article when not splitting, and makes chapter
        /// and assets paths relative to it.
        /// </summary>
        public string RootDir { get; set; }

        public string AssetsDir { get; set; }
    }

    public class ExportManualChapter
    {
        public ExportManualChapter(Guid id, string title, ExportArticle[] articles, string path)
        {
            Id = id;
            Title = title;
            Articles = articles;
            Path = path;
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public ExportArticle[] Articles { get; set; }

        /// <summary>
        /// The manual mapping stores this relative to the manual's RootDir.
        /// </summary>
        public string Path { get; set; }
    }
}
