/*
 * Classifies a tree item as None (0), Container or Leaf.
 */
namespace BelreVia.Metro.Dialogs.GenericBrowseDialogs {
    public enum TreeViewItemType {
        None,
        Container,
        Leaf
    }
}
