/*
 * Points to a manual by title only; unlike the article and chapter references it has no id, and
 * its path is held in the base.
 */
using System;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.Data
{
    public class OutputV3ManualReference : OutputV3Reference
    {
        [Obsolete("You don't look like a serializer", true)]
        public OutputV3ManualReference()
        {
        }

        public OutputV3ManualReference(string title, string relativePath)
            : base(relativePath)
        {
            Title = title;
        }

        [XmlElement("title")]
        public string Title { get; set; }
    }
}
