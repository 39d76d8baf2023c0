/*
 * Lists five sharing targets, numbered 0 to 4 in declared order.
 */
namespace BelreVia.Metro {
    public enum SharingOption {
        EasyDITA,
        Confluence,
        WordPress,
        SharePoint,
        HowTo,
    }
}
