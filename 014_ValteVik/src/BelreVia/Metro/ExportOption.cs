/*
 * Lists seven export choices, numbered from History (0) to Xml (6).
 */
namespace BelreVia.Metro {
    public enum ExportOption {
        History,
        Word,
        Dita,
        Html,
        Pdf,
        Image,
        Xml,
    }
}
