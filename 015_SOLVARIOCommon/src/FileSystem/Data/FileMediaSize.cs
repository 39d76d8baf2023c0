using System;

namespace SOLVARIO.Common.FileSystem.Data {

    /// <summary>
    /// Size of the physical, un-cropped, non-rotated media associated with a file.  E.g. possibly showing the amount of space required to
    /// materialize an image or video file.
    /// </summary>
    [Serializable]
    public class FileMediaSize {
        /// <summary>
        /// Obsolete-as-error makes direct calls fail to compile, while XmlSerializer still needs
        /// and uses this public parameterless constructor.
        /// </summary>
        [Obsolete("You don't look like a serializer", true)]
        public FileMediaSize() { }

        /// <summary>
        /// No range checks: zero or negative sizes are stored as given.
        /// </summary>
        public FileMediaSize(int width, int height) {
            Width = width;
            Height = height;
        }

        [System.Xml.Serialization.XmlAttribute("width")]
        public int Width { get; set; }

        [System.Xml.Serialization.XmlAttribute("height")]
        public int Height { get; set; }
    }

}
