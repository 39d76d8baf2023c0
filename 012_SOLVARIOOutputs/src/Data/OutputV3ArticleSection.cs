/*
 * A titled group of steps inside an article, serialized as an id, a title and a steps list of step
 * elements.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public class OutputV3ArticleSection
    {
	    [Obsolete("You don't look like a serializer", true)]
	    public OutputV3ArticleSection()
	    {
	    }

        public OutputV3ArticleSection(Guid id, string title)
        {
            Id = id;
            Title = title;
        }

        [XmlElement("id")]
        public Guid Id { get; set; }

        [XmlElement("title")]
        public string Title { get; set; }

        [XmlArray("steps")]
        [XmlArrayItem("step")]
        public OutputV3ArticleStep[] Steps { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: Steps still points to the same array, so changing
        /// an element through one copy shows in both.
        /// </summary>
        public OutputV3ArticleSection Copy()
        {
            return (OutputV3ArticleSection)MemberwiseClone();
        }
    }
}
