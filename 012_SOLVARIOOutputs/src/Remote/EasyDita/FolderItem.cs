/*
 * Folder entry that reports its kind as Folder and holds its child folders and resources;
 * EasyDitaProvider.GetContent reads both lists.
 */
using System.Collections.Generic;

namespace SOLVARIO.Outputs.Remote.EasyDita
{
    public class FolderItem : ContentItem
    {
        public override ContentItemType Type
        {
            get { return ContentItemType.Folder; }
        }
        public List<FolderItem> ChildFolders { get; set; }
        public List<ResourceItem> ChildResources { get; set; }
    }
}
