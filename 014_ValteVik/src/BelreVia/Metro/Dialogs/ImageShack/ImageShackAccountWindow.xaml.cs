using Se7enRedLines.UI.MVVM;
using SOLVARIO.Common;
using SOLVARIO.Common.Data;


namespace BelreVia.Metro.Dialogs.ImageShack
{
    /// <summary>
    /// Interaction logic for ImageShackAccountWindow.xaml
    /// </summary>
    public partial class ImageShackAccountWindow : WindowBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageShackAccountWindow" /> class.
        /// </summary>
        public ImageShackAccountWindow()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImageShackAccountWindow" /> class.
        /// </summary>
        /// <param name="account">The account. Pass non-null value to edit an existing account.</param>
        public ImageShackAccountWindow(ImageShackAccount account)
        {
            // Parents the dialog to the main application window before its XAML is loaded.
            Owner = PDRuntimeContext.Current.Window;
            InitializeComponent();
            // Passing null selects add mode in the view model; a non-null account selects edit
            // mode.
            Model = new ImageShackAccountWindowViewModel(account);
        }
    }
}
