/*
 * Publish settings: an account Guid plus the same template name, image quality and image scale
 * that ExportParameters holds.
 */
using System;

namespace SOLVARIO.Common.Data
{
    public class PublishParameters
    {
        public PublishParameters(Guid accountId, string templateName, ImageQuality imageQuality, double imageScale)
        {
            AccountId = accountId;
            TemplateName = templateName;
            ImageQuality = imageQuality;
            ImageScale = imageScale;
        }

        public Guid AccountId { get; set; }

        public string TemplateName { get; set; }

        public ImageQuality ImageQuality { get; set; }

        public double ImageScale { get; set; }
    }
}
