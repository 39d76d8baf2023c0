/*
 * Export settings: template name, image quality and image scale, stored as given with no range
 * check on the scale.
 */
namespace SOLVARIO.Common.Data
{
    public class ExportParameters
    {
        public ExportParameters(string templateName, ImageQuality imageQuality, double imageScale)
        {
            TemplateName = templateName;
            ImageQuality = imageQuality;
            ImageScale = imageScale;
        }

        public string TemplateName { get; set; }

        public ImageQuality ImageQuality { get; set; }

        public double ImageScale { get; set; }
    }
}
