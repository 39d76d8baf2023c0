/*
 * Document view model for a workspace that adds a notifying Name property.
 */
using System;

namespace SOLVARIO.UI.Data
{
    public class WorkspaceViewModel : DocumentBaseViewModel
    {
        private string _name;

        public WorkspaceViewModel( string name, DateTime modifiedAt, string originalFilePath ) : base( modifiedAt, originalFilePath )
        {
            // The field is assigned directly, so no change notification fires during construction.
            _name = name;
        }

        public string Name
        {
            get => _name;
            set => Set( () => Name, ref _name, value );
        }
    }
}
