/*
 * Model handed to the Razor PDF templates: title, author, encoded description, base directory,
 * contents flag, and steps both as a flat list and grouped under their sections.
 */
using System;

namespace SOLVARIO.Outputs.Local.Pdf {
    public class PdfTemplateModel {
        public string BaseDirectory { get; set; }
        public bool IncludeSlidesInToC { get; set; }
        public string Title { get; set; }
        public string Author { get; set; }
        public string Description { get; set; }
        public Section[] Sections { get; set; }
        public Step[] Steps { get; set; }

        public class Step {
            public Guid Id { get; set; }
            public string Title { get; set; }
            public string Description { get; set; }
            public string ImagePath { get; set; }
            /// <summary>
            /// The same Section object lists this step in its Steps array, so the links between
            /// steps and sections form a cycle.
            /// </summary>
            public Section Section { get; set; }
        }
        public class Section {
            public Guid Id { get; set; }
            public string Title { get; set; }
            public Step[] Steps { get; set; }
        }
    }
}
