/*
 * Plain data classes for version 2 content: document options, titled sections of slides, and each
 * slide's optional image path with its annotation shapes.
 */
using System;
using System.ComponentModel;
using System.IO;

namespace SOLVARIO.Common.FileSystem.Data
{
    public class DocumentFile2Options
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string AuthorName { get; set; }
        public DateTime LastChangedAt { get; set; }        
    }
    public class DocumentFile2Section
    {
        public string Title { get; set; }
        public DocumentFile2Slide[] Slides { get; set; }

        /// <summary>
        /// An untitled section counts as the default one; FromFile flattens a lone default section
        /// into unsectioned steps.
        /// </summary>
        public bool IsDefault { get { return string.IsNullOrEmpty(Title); } }
    }
    public class DocumentFile2Slide
    {
        public string Title { get; set; }
        public string Description { get; set; }

        public DocumentFile2SlideImage Image { get; set; }
    }
    public class DocumentFile2SlideImage
    {
        public string Path { get; set; }

        public PropertiesGraphicsBase[] Annotations { get; set; }
    }
}
