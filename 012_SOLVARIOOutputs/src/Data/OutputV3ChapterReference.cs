/*
 * Points to a chapter by id and title; the OutputV3Reference base stores the path and writes it as
 * a path element.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public class OutputV3ChapterReference : OutputV3Reference
    {
        [Obsolete("You don't look like a serializer", true)]
        public OutputV3ChapterReference()
        {
        }

        public OutputV3ChapterReference(Guid id, string title, string relativePath)
            : base(relativePath)
        {
            Id = id;
            Title = title;
        }

        [XmlElement("id")]
        public Guid Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }
    }
}
