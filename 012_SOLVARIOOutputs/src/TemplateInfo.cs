/*
 * Describes one loaded export template by its name, type, folder and preview image path.
 */
using System;

namespace SOLVARIO.Outputs
{
    public class TemplateInfo
    {
        public TemplateInfo(string name, TemplateType type, string path, string articlePreviewPath)
        {
            // Every construction creates a new Id, so a reload gives new Ids even to template
            // folders that have not changed.
            Id = Guid.NewGuid();
            Name = name;
            Type = type;
            Path = path;
            ArticlePreviewPath = articlePreviewPath;
        }

        public Guid Id { get; protected set; }
        public string Name { get; protected set; }
        public TemplateType Type { get; protected set; }
        public string Path { get; protected set; }
        public string ArticlePreviewPath { get; protected set; }
    }
}
