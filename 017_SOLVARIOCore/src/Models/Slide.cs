using SOLVARIO.Controls;

namespace SOLVARIO.Core.Models
{
    /// <summary>
    /// Represents page in documentation
    /// </summary>
    public class Slide
    {
        /// <summary>
        /// Title of page
        /// </summary>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Description of page
        /// </summary>
        public string Description
        {
            get;
            set;
        }

        /// <summary>
        /// Image that represents session
        /// </summary>
        public SlideImage Image
        {
            get;
            set;
        }
    }
}
