/*
 * Lists two activation modes: Internet (0) and Email (1).
 */
namespace BelreVia.Metro.Dialogs.ActivationDialog {
    public enum ActivationMode {
        Internet,
        Email
    }
}
