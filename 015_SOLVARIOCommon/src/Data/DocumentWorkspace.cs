/*
 * Workspace document listing single articles and manuals by reference, with their directories,
 * service accounts and templates, on top of DocumentBase.
 */
using System;
using System.Collections.Generic;
using SOLVARIO.Common.Data.Template;

namespace SOLVARIO.Common.Data
{
    public class DocumentWorkspace : DocumentBase
    {
        public DocumentWorkspace(String name, String singlesDir, String manualsDir, DocumentWorkspaceArticleReference[] singles, 
            DocumentWorkspaceManualReference[] manuals, ServiceAccount[] accounts, DocumentMetadata metadata, string rootDir)
            : base(metadata, rootDir)
        {
            Name = name;
            SinglesDir = singlesDir;
            ManualsDir = manualsDir;
            // Null reference arrays become empty arrays and accounts are copied into a new list,
            // so these are non-null right after construction. Templates is not set here and stays
            // null until assigned.
            Singles = singles ?? new DocumentWorkspaceArticleReference[0];
            Manuals = manuals ?? new DocumentWorkspaceManualReference[0];
            Accounts = new List<ServiceAccount>(accounts ?? new ServiceAccount[0]);
        }

        public String Name { get; set; }

        public DocumentWorkspaceArticleReference[] Singles { get; set; }
        
        public DocumentWorkspaceManualReference[] Manuals { get; set; }

        public List<ServiceAccount> Accounts { get; protected set; }

        public ITemplate[] Templates { get; set; }

        public String SinglesDir { get; protected set; }

        public String ManualsDir { get; protected set; }
    }
}
