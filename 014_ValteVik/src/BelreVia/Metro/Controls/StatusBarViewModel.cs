/*
 * Status bar view model that passes each new text to the base ViewModel's SetValue under a fixed
 * key.
 */
namespace BelreVia.Metro.Controls
{
    using Se7enRedLines.UI.MVVM;

    public class StatusBarViewModel : ViewModel
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StatusBarViewModel"/> class.
        /// </summary>
        public StatusBarViewModel()
        { }

        #endregion Public Constructors

        #region Internal Properties

        /// <summary>
        /// Nothing in this class reads it. It is visible only within the assembly and to
        /// subclasses.
        /// </summary>
        protected internal StatusBar Control { get; set; }

        #endregion Internal Properties

        #region Private Fields

        /// <summary>
        /// Key for the status text; code that reads the value back has to use the same string.
        /// </summary>
        private const string ValueText = "text";

        #endregion Private Fields

        #region Public Methods

        public void OnTextChanged(string newValue)
        {
            // Passes the text unchanged, with no check for null or empty values.
            SetValue(ValueText, newValue);
        }

        #endregion Public Methods
    }
}
