/*
 * Resource entry that reports its kind as Resource and carries status and MIME type text.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class ResourceItem : ContentItem
    {
        public override ContentItemType Type
        {
            get { return ContentItemType.Resource; }
        }
        public string Status { get; set; }
        public string MimeType { get; set; }
    }
}
