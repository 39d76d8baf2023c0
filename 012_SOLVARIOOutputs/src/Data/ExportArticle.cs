/*
 * Holds one article's data for export: its identity, text, author, sections, ordered steps, and
 * the root, assets and media directories. Mapper turns the directories into relative paths. The
 * constructor only stores its arguments, and every property stays settable. When a manual is
 * mapped without splitting, the manual mapping overwrites RootDir.
 */
using System;
using SOLVARIO.Outputs.Job;

namespace SOLVARIO.Outputs.Data
{
    public class ExportArticle : ExportDocumentBase
    {
        public ExportArticle(Guid id, string title, string description,
            ExportAuthor author, ExportArticleSection[] sections, ExportArticleStep[] steps, string rootDir, string assetsDir, string mediaDir)
        {
            Id = id;
            Title = title;
            Description = description;
            Author = author;
            Sections = sections;
            Steps = steps;
            RootDir = rootDir;
            AssetsDir = assetsDir;
            MediaDir = mediaDir;
        }

        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public ExportAuthor Author { get; set; }

        public ExportArticleSection[] Sections { get; set; }

        /// <summary>
        /// The mappers enumerate this array with no null check, unlike Sections, so it has to be
        /// present.
        /// </summary>
        public ExportArticleStep[] Steps { get; set; }

        public string RootDir { get; set; }

        public string AssetsDir { get; set; }

        public string MediaDir { get; set; }
    }
}
