/*
 * Extension methods that turn workspace document entities into view models. Each returns null when
 * given null. Only the workspace mapping also copies RootDir.
 */
using SOLVARIO.Common.Data;

namespace SOLVARIO.UI.Data
{
    public static class WorkspaceMapper
    {
        public static WorkspaceViewModel ToViewModel( this DocumentWorkspace entity )
        {
            if( entity == null )
                return null;

            // This reads entity.Metadata.ModifiedAt, so Metadata must be non-null.
            return new WorkspaceViewModel( entity.Name, entity.Metadata.ModifiedAt, entity.OriginalFilePath ){ RootDir = entity.RootDir };
        }

        public static ManualViewModel ToViewModel( this DocumentWorkspaceManualReference entity )
        {
            if( entity == null )
                return null;

            // References carry no description or author, so both are passed as null.
            return new ManualViewModel( entity.Title, null, null, entity.ModifiedAt, entity.Path );
        }

        public static WorkspaceArticleViewModel ToViewModel( this DocumentWorkspaceArticleReference entity )
        {
            if( entity == null )
                return null;

            return new WorkspaceArticleViewModel( entity.Title, entity.ModifiedAt, entity.Path );
        }
    }
}
