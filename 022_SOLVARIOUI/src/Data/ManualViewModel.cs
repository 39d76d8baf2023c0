/*
 * Document view model for a manual. It adds title, author and description to the modification time
 * and file path kept by DocumentBaseViewModel.
 */
using System;
using SOLVARIO.Common.Data;

namespace SOLVARIO.UI.Data
{
    public class ManualViewModel : DocumentBaseViewModel
    {
        private string _title;
        private string _author;
        private string _description;

        /// <summary>
        /// The parameter order is title, description, then author. The fields are assigned
        /// directly, so no change notifications fire during construction.
        /// </summary>
        public ManualViewModel( string title, string description, string author, DateTime modifiedAt, string originalFilePath ) : base( modifiedAt, originalFilePath )
        {
            _title = title;
            _author = author;
            _description = description;
        }

        public string Title
        {
            get => _title;
            set => Set( () => Title, ref _title, value );
        }

        public string Author
        {
            get => _author;
            set => Set( () => Author, ref _author, value );
        }

        public string Description
        {
            get => _description;
            set => Set( () => Description, ref _description, value );
        }

        public override string ToString()
        {
            // For example, a manual titled "Setup" prints as "Manual: Setup".
            return $"Manual: {Title}";
        }
    }
}
