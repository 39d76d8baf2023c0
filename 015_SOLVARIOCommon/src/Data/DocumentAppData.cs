/*
 * Application data document that adds app info, referenced workspaces and options to the metadata
 * and root directory kept by DocumentBase.
 */
using System.Collections.Generic;

namespace SOLVARIO.Common.Data
{
    public class DocumentAppData : DocumentBase
    {
        public DocumentAppData(DocumentAppDataInfo info, DocumentWorkspaceReference[] workspaces, DocumentAppDataOptions options, 
            DocumentMetadata metadata, string rootDir)
            : base(metadata, rootDir)
        {
            // Copies the array into a new list, so a null array makes this throw.
            Workspaces = new List<DocumentWorkspaceReference>(workspaces);
            Info = info;
            Options = options;
        }

        public DocumentAppDataInfo Info { get; protected set; }

        public List<DocumentWorkspaceReference> Workspaces { get; protected set; }

        public DocumentAppDataOptions Options { get; set; }
    }
}
