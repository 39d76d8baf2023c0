using System;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro.Dialogs.ManualBrowse
{
    /// <summary>
    /// Describes one use of the manual browse dialog: its title, a predicate that enables OK for a
    /// given tree item, and the action run on OK.
    /// </summary>
    public class ManualBrowseDialogContext
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManualBrowseDialogContext"/> class.
        /// </summary>
        public ManualBrowseDialogContext(string title,
               Func<ManualTreeItemViewModel, bool> canDoOk,
               Func<ManualTreeItemViewModel, bool> onOk)
        {
            // Both callbacks receive the tree item the user picked; OnOk returns a bool result to
            // its caller.
            CanDoOk = canDoOk;
            OnOk = onOk;
            Title = title;
        }

        /// <summary>
        /// Gets the can do ok.
        /// </summary>
        public Func<ManualTreeItemViewModel, bool> CanDoOk { get; protected set; }

        /// <summary>
        /// Gets the on ok.
        /// </summary>
        public Func<ManualTreeItemViewModel, bool> OnOk { get; protected set; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title { get; protected set; }

        /// <summary>
        /// Gets or sets the selected.
        /// </summary>
        public ManualTreeItemViewModel Selected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [only with chapter].
        /// </summary>
        public bool OnlyWithChapter { get; set; }

    }
}
