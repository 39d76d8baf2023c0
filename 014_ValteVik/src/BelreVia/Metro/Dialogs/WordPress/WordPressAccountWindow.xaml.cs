namespace BelreVia.Metro.Dialogs.WordPress {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using SOLVARIO.Common;
    using SOLVARIO.Common.Data;
    using Se7enRedLines.UI.MVVM;

    /**
     * <remarks>
     * This is the Code-Behind class, you can use this class to write functions
     * which cannot be written in the XAML, like animations.
     * </remarks>
     */
    public partial class WordpressAccountWindow : WindowBase {
        #region Constructors
        public WordpressAccountWindow()
			: this(null)
		{

		}

		/// <summary>
		/// Passing null opens the dialog in "add" mode; an account opens it in "change" mode. The
		/// owner is set before the content is built.
		/// </summary>
		public WordpressAccountWindow(WordPressAccount account)
		{
			Owner = PDRuntimeContext.Current.Window;
			InitializeComponent();
			this.Model = new WordPressAccountWindowViewModel(account);

		}
        #endregion
    }
}
