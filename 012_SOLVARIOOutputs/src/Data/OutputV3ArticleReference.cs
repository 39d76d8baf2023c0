/*
 * Points to another article by id, title and description, while the OutputV3Reference base holds
 * its path. An article uses two of these for its previous and next neighbours, and calling the
 * protected parameterless constructor from code is a compile error.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public class OutputV3ArticleReference : OutputV3Reference
    {
        [Obsolete("You don't look like a serializer", true)]
        protected OutputV3ArticleReference()
        {
        }

        public OutputV3ArticleReference(Guid id, string title, string description, string relativePath)
            : base(relativePath)
        {
            Id = id;
            Title = title;
            Description = description;
        }

        [XmlElement("id")]
        public Guid Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }
    }
}
