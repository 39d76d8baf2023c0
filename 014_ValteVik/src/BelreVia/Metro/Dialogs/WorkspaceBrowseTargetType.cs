/*
 * Names two workspace browse targets, Article and Manual, as a flags enum.
 */
using System;

namespace BelreVia.Metro.Dialogs {
    [Flags]
    public enum WorkspaceBrowseTargetType {
        Article,
        Manual
    }
}
