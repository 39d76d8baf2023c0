/*
 * Media attached to an article step. It is an empty base type with an image subtype, whose file
 * name, width and height the mappers copy into output images.
 */
namespace SOLVARIO.Outputs.Data
{
    public class ExportArticleMedia
    {

        public ExportArticleMedia()
        {
        }
    }

    public class ExportArticleMediaImage : ExportArticleMedia
    {
        public ExportArticleMediaImage(string fileName, int width, int height)
        {
            FileName = fileName;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// The mappers use either this file name alone or a path relative to a root directory.
        /// </summary>
        public string FileName { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
