/*
 * Common base for easyDITA folder and resource entries, each reporting its kind through Type.
 */
namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public abstract class ContentItem
    {
        public abstract ContentItemType Type { get; }
        public string ID { get; set; }
        public string Name { get; set; }
    }
}
