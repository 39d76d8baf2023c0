// Completion delegates and event arguments of the ConfluenceSoapServiceService proxy (the wsdl.exe form: Result reads the first reply value).
namespace SOLVARIO.Outputs.com.atlassian.developer {
    using System.ComponentModel;
    using E = System.Exception;
    /// <summary>
    /// Base of every typed result below. Result first calls RaiseExceptionIfNecessary, so reading
    /// it throws TargetInvocationException when the call failed and InvalidOperationException when
    /// it was cancelled.
    /// </summary>
    public class SoapCompletedArgs<T> : AsyncCompletedEventArgs {
        private readonly object[] results;
        /// <summary>
        /// Internal, so only the proxy in this assembly creates these arguments.
        /// </summary>
        internal SoapCompletedArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        /// <summary>
        /// Only results[0] is read and cast to T; any further reply values are ignored.
        /// </summary>
        public T Result { get { RaiseExceptionIfNecessary(); return (T)results[0]; } }
    }
    public delegate void addAnonymousPermissionToSpaceCompletedEventHandler(object s, addAnonymousPermissionToSpaceCompletedEventArgs e);
    public class addAnonymousPermissionToSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal addAnonymousPermissionToSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addAnonymousPermissionsToSpaceCompletedEventHandler(object s, addAnonymousPermissionsToSpaceCompletedEventArgs e);
    public class addAnonymousPermissionsToSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal addAnonymousPermissionsToSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addAnonymousUsePermissionCompletedEventHandler(object s, addAnonymousUsePermissionCompletedEventArgs e);
    public class addAnonymousUsePermissionCompletedEventArgs : SoapCompletedArgs<bool> { internal addAnonymousUsePermissionCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addAnonymousViewUserProfilePermissionCompletedEventHandler(object s, addAnonymousViewUserProfilePermissionCompletedEventArgs e);
    public class addAnonymousViewUserProfilePermissionCompletedEventArgs : SoapCompletedArgs<bool> { internal addAnonymousViewUserProfilePermissionCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addAttachmentCompletedEventHandler(object s, addAttachmentCompletedEventArgs e);
    public class addAttachmentCompletedEventArgs : SoapCompletedArgs<RemoteAttachment> { internal addAttachmentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    /// <summary>
    /// The "1" suffix names a second operation of the same name, which gets its own delegate and
    /// arguments; exportSpace1, getPage1, getPageSummary1, renderContent1 and search1 follow the
    /// same pattern.
    /// </summary>
    public delegate void addAttachment1CompletedEventHandler(object s, addAttachment1CompletedEventArgs e);
    public class addAttachment1CompletedEventArgs : SoapCompletedArgs<RemoteAttachment> { internal addAttachment1CompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addCommentCompletedEventHandler(object s, addCommentCompletedEventArgs e);
    public class addCommentCompletedEventArgs : SoapCompletedArgs<RemoteComment> { internal addCommentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addGlobalPermissionCompletedEventHandler(object s, addGlobalPermissionCompletedEventArgs e);
    public class addGlobalPermissionCompletedEventArgs : SoapCompletedArgs<bool> { internal addGlobalPermissionCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addGlobalPermissionsCompletedEventHandler(object s, addGlobalPermissionsCompletedEventArgs e);
    public class addGlobalPermissionsCompletedEventArgs : SoapCompletedArgs<bool> { internal addGlobalPermissionsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addGroupCompletedEventHandler(object s, addGroupCompletedEventArgs e);
    public class addGroupCompletedEventArgs : SoapCompletedArgs<bool> { internal addGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addLabelByIdCompletedEventHandler(object s, addLabelByIdCompletedEventArgs e);
    public class addLabelByIdCompletedEventArgs : SoapCompletedArgs<bool> { internal addLabelByIdCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addLabelByNameCompletedEventHandler(object s, addLabelByNameCompletedEventArgs e);
    public class addLabelByNameCompletedEventArgs : SoapCompletedArgs<bool> { internal addLabelByNameCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addLabelByNameToSpaceCompletedEventHandler(object s, addLabelByNameToSpaceCompletedEventArgs e);
    public class addLabelByNameToSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal addLabelByNameToSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addLabelByObjectCompletedEventHandler(object s, addLabelByObjectCompletedEventArgs e);
    public class addLabelByObjectCompletedEventArgs : SoapCompletedArgs<bool> { internal addLabelByObjectCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addPermissionToSpaceCompletedEventHandler(object s, addPermissionToSpaceCompletedEventArgs e);
    public class addPermissionToSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal addPermissionToSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addPermissionsToSpaceCompletedEventHandler(object s, addPermissionsToSpaceCompletedEventArgs e);
    public class addPermissionsToSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal addPermissionsToSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addPersonalSpaceCompletedEventHandler(object s, addPersonalSpaceCompletedEventArgs e);
    public class addPersonalSpaceCompletedEventArgs : SoapCompletedArgs<RemoteSpace> { internal addPersonalSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addPersonalSpaceWithDefaultPermissionsCompletedEventHandler(object s, addPersonalSpaceWithDefaultPermissionsCompletedEventArgs e);
    public class addPersonalSpaceWithDefaultPermissionsCompletedEventArgs : SoapCompletedArgs<RemoteSpace> { internal addPersonalSpaceWithDefaultPermissionsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addProfilePictureCompletedEventHandler(object s, addProfilePictureCompletedEventArgs e);
    public class addProfilePictureCompletedEventArgs : SoapCompletedArgs<bool> { internal addProfilePictureCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addSpaceCompletedEventHandler(object s, addSpaceCompletedEventArgs e);
    public class addSpaceCompletedEventArgs : SoapCompletedArgs<RemoteSpace> { internal addSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addSpaceGroupCompletedEventHandler(object s, addSpaceGroupCompletedEventArgs e);
    public class addSpaceGroupCompletedEventArgs : SoapCompletedArgs<RemoteSpaceGroup> { internal addSpaceGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void addSpaceWithDefaultPermissionsCompletedEventHandler(object s, addSpaceWithDefaultPermissionsCompletedEventArgs e);
    public class addSpaceWithDefaultPermissionsCompletedEventArgs : SoapCompletedArgs<RemoteSpace> { internal addSpaceWithDefaultPermissionsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    /// <summary>
    /// addUser and addUser1 return no value, so their handlers get plain AsyncCompletedEventArgs
    /// with no Result; check Error and Cancelled instead.
    /// </summary>
    public delegate void addUserCompletedEventHandler(object s, AsyncCompletedEventArgs e);
    public delegate void addUser1CompletedEventHandler(object s, AsyncCompletedEventArgs e);
    public delegate void addUserToGroupCompletedEventHandler(object s, addUserToGroupCompletedEventArgs e);
    public class addUserToGroupCompletedEventArgs : SoapCompletedArgs<bool> { internal addUserToGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void changeMyPasswordCompletedEventHandler(object s, changeMyPasswordCompletedEventArgs e);
    public class changeMyPasswordCompletedEventArgs : SoapCompletedArgs<bool> { internal changeMyPasswordCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void changeUserPasswordCompletedEventHandler(object s, changeUserPasswordCompletedEventArgs e);
    public class changeUserPasswordCompletedEventArgs : SoapCompletedArgs<bool> { internal changeUserPasswordCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void clearIndexQueueCompletedEventHandler(object s, clearIndexQueueCompletedEventArgs e);
    public class clearIndexQueueCompletedEventArgs : SoapCompletedArgs<bool> { internal clearIndexQueueCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void convertWikiToStorageFormatCompletedEventHandler(object s, convertWikiToStorageFormatCompletedEventArgs e);
    public class convertWikiToStorageFormatCompletedEventArgs : SoapCompletedArgs<string> { internal convertWikiToStorageFormatCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void deactivateUserCompletedEventHandler(object s, deactivateUserCompletedEventArgs e);
    public class deactivateUserCompletedEventArgs : SoapCompletedArgs<bool> { internal deactivateUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void editCommentCompletedEventHandler(object s, editCommentCompletedEventArgs e);
    public class editCommentCompletedEventArgs : SoapCompletedArgs<RemoteComment> { internal editCommentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void editUserCompletedEventHandler(object s, editUserCompletedEventArgs e);
    public class editUserCompletedEventArgs : SoapCompletedArgs<bool> { internal editUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void emptyTrashCompletedEventHandler(object s, emptyTrashCompletedEventArgs e);
    public class emptyTrashCompletedEventArgs : SoapCompletedArgs<bool> { internal emptyTrashCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void exportSiteCompletedEventHandler(object s, exportSiteCompletedEventArgs e);
    public class exportSiteCompletedEventArgs : SoapCompletedArgs<string> { internal exportSiteCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void exportSpaceCompletedEventHandler(object s, exportSpaceCompletedEventArgs e);
    public class exportSpaceCompletedEventArgs : SoapCompletedArgs<string> { internal exportSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void exportSpace1CompletedEventHandler(object s, exportSpace1CompletedEventArgs e);
    public class exportSpace1CompletedEventArgs : SoapCompletedArgs<string> { internal exportSpace1CompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void flushIndexQueueCompletedEventHandler(object s, flushIndexQueueCompletedEventArgs e);
    public class flushIndexQueueCompletedEventArgs : SoapCompletedArgs<bool> { internal flushIndexQueueCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getActiveUsersCompletedEventHandler(object s, getActiveUsersCompletedEventArgs e);
    public class getActiveUsersCompletedEventArgs : SoapCompletedArgs<string[]> { internal getActiveUsersCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getAncestorsCompletedEventHandler(object s, getAncestorsCompletedEventArgs e);
    public class getAncestorsCompletedEventArgs : SoapCompletedArgs<RemotePageSummary[]> { internal getAncestorsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getAttachmentCompletedEventHandler(object s, getAttachmentCompletedEventArgs e);
    public class getAttachmentCompletedEventArgs : SoapCompletedArgs<RemoteAttachment> { internal getAttachmentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getAttachmentDataCompletedEventHandler(object s, getAttachmentDataCompletedEventArgs e);
    public class getAttachmentDataCompletedEventArgs : SoapCompletedArgs<byte[]> { internal getAttachmentDataCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getAttachmentsCompletedEventHandler(object s, getAttachmentsCompletedEventArgs e);
    public class getAttachmentsCompletedEventArgs : SoapCompletedArgs<RemoteAttachment[]> { internal getAttachmentsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getBlogEntriesCompletedEventHandler(object s, getBlogEntriesCompletedEventArgs e);
    public class getBlogEntriesCompletedEventArgs : SoapCompletedArgs<RemoteBlogEntrySummary[]> { internal getBlogEntriesCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getBlogEntryCompletedEventHandler(object s, getBlogEntryCompletedEventArgs e);
    public class getBlogEntryCompletedEventArgs : SoapCompletedArgs<RemoteBlogEntry> { internal getBlogEntryCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getBlogEntryByDateAndTitleCompletedEventHandler(object s, getBlogEntryByDateAndTitleCompletedEventArgs e);
    public class getBlogEntryByDateAndTitleCompletedEventArgs : SoapCompletedArgs<RemoteBlogEntry> { internal getBlogEntryByDateAndTitleCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getBlogEntryByDayAndTitleCompletedEventHandler(object s, getBlogEntryByDayAndTitleCompletedEventArgs e);
    public class getBlogEntryByDayAndTitleCompletedEventArgs : SoapCompletedArgs<RemoteBlogEntry> { internal getBlogEntryByDayAndTitleCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getChildrenCompletedEventHandler(object s, getChildrenCompletedEventArgs e);
    public class getChildrenCompletedEventArgs : SoapCompletedArgs<RemotePageSummary[]> { internal getChildrenCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getClusterInformationCompletedEventHandler(object s, getClusterInformationCompletedEventArgs e);
    public class getClusterInformationCompletedEventArgs : SoapCompletedArgs<RemoteClusterInformation> { internal getClusterInformationCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getClusterNodeStatusesCompletedEventHandler(object s, getClusterNodeStatusesCompletedEventArgs e);
    public class getClusterNodeStatusesCompletedEventArgs : SoapCompletedArgs<RemoteNodeStatus[]> { internal getClusterNodeStatusesCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getCommentCompletedEventHandler(object s, getCommentCompletedEventArgs e);
    public class getCommentCompletedEventArgs : SoapCompletedArgs<RemoteComment> { internal getCommentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getCommentsCompletedEventHandler(object s, getCommentsCompletedEventArgs e);
    public class getCommentsCompletedEventArgs : SoapCompletedArgs<RemoteComment[]> { internal getCommentsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getContentPermissionSetCompletedEventHandler(object s, getContentPermissionSetCompletedEventArgs e);
    public class getContentPermissionSetCompletedEventArgs : SoapCompletedArgs<RemoteContentPermissionSet> { internal getContentPermissionSetCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getContentPermissionSetsCompletedEventHandler(object s, getContentPermissionSetsCompletedEventArgs e);
    public class getContentPermissionSetsCompletedEventArgs : SoapCompletedArgs<RemoteContentPermissionSet[]> { internal getContentPermissionSetsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getDescendentsCompletedEventHandler(object s, getDescendentsCompletedEventArgs e);
    public class getDescendentsCompletedEventArgs : SoapCompletedArgs<RemotePageSummary[]> { internal getDescendentsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getGroupsCompletedEventHandler(object s, getGroupsCompletedEventArgs e);
    public class getGroupsCompletedEventArgs : SoapCompletedArgs<string[]> { internal getGroupsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getLabelContentByIdCompletedEventHandler(object s, getLabelContentByIdCompletedEventArgs e);
    public class getLabelContentByIdCompletedEventArgs : SoapCompletedArgs<RemoteSearchResult[]> { internal getLabelContentByIdCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getLabelContentByNameCompletedEventHandler(object s, getLabelContentByNameCompletedEventArgs e);
    public class getLabelContentByNameCompletedEventArgs : SoapCompletedArgs<RemoteSearchResult[]> { internal getLabelContentByNameCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getLabelContentByObjectCompletedEventHandler(object s, getLabelContentByObjectCompletedEventArgs e);
    public class getLabelContentByObjectCompletedEventArgs : SoapCompletedArgs<RemoteSearchResult[]> { internal getLabelContentByObjectCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getLabelsByDetailCompletedEventHandler(object s, getLabelsByDetailCompletedEventArgs e);
    public class getLabelsByDetailCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getLabelsByDetailCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getLabelsByIdCompletedEventHandler(object s, getLabelsByIdCompletedEventArgs e);
    public class getLabelsByIdCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getLabelsByIdCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getMostPopularLabelsCompletedEventHandler(object s, getMostPopularLabelsCompletedEventArgs e);
    public class getMostPopularLabelsCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getMostPopularLabelsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getMostPopularLabelsInSpaceCompletedEventHandler(object s, getMostPopularLabelsInSpaceCompletedEventArgs e);
    public class getMostPopularLabelsInSpaceCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getMostPopularLabelsInSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPageCompletedEventHandler(object s, getPageCompletedEventArgs e);
    public class getPageCompletedEventArgs : SoapCompletedArgs<RemotePage> { internal getPageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPage1CompletedEventHandler(object s, getPage1CompletedEventArgs e);
    public class getPage1CompletedEventArgs : SoapCompletedArgs<RemotePage> { internal getPage1CompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPageHistoryCompletedEventHandler(object s, getPageHistoryCompletedEventArgs e);
    public class getPageHistoryCompletedEventArgs : SoapCompletedArgs<RemotePageHistory[]> { internal getPageHistoryCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPagePermissionsCompletedEventHandler(object s, getPagePermissionsCompletedEventArgs e);
    public class getPagePermissionsCompletedEventArgs : SoapCompletedArgs<RemotePermission[]> { internal getPagePermissionsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPageSummaryCompletedEventHandler(object s, getPageSummaryCompletedEventArgs e);
    public class getPageSummaryCompletedEventArgs : SoapCompletedArgs<RemotePageSummary> { internal getPageSummaryCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPageSummary1CompletedEventHandler(object s, getPageSummary1CompletedEventArgs e);
    public class getPageSummary1CompletedEventArgs : SoapCompletedArgs<RemotePageSummary> { internal getPageSummary1CompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPagesCompletedEventHandler(object s, getPagesCompletedEventArgs e);
    public class getPagesCompletedEventArgs : SoapCompletedArgs<RemotePageSummary[]> { internal getPagesCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPermissionsCompletedEventHandler(object s, getPermissionsCompletedEventArgs e);
    public class getPermissionsCompletedEventArgs : SoapCompletedArgs<string[]> { internal getPermissionsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getPermissionsForUserCompletedEventHandler(object s, getPermissionsForUserCompletedEventArgs e);
    public class getPermissionsForUserCompletedEventArgs : SoapCompletedArgs<string[]> { internal getPermissionsForUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getRecentlyUsedLabelsCompletedEventHandler(object s, getRecentlyUsedLabelsCompletedEventArgs e);
    public class getRecentlyUsedLabelsCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getRecentlyUsedLabelsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getRecentlyUsedLabelsInSpaceCompletedEventHandler(object s, getRecentlyUsedLabelsInSpaceCompletedEventArgs e);
    public class getRecentlyUsedLabelsInSpaceCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getRecentlyUsedLabelsInSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getRelatedLabelsCompletedEventHandler(object s, getRelatedLabelsCompletedEventArgs e);
    public class getRelatedLabelsCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getRelatedLabelsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getRelatedLabelsInSpaceCompletedEventHandler(object s, getRelatedLabelsInSpaceCompletedEventArgs e);
    public class getRelatedLabelsInSpaceCompletedEventArgs : SoapCompletedArgs<RemoteLabel[]> { internal getRelatedLabelsInSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getServerInfoCompletedEventHandler(object s, getServerInfoCompletedEventArgs e);
    public class getServerInfoCompletedEventArgs : SoapCompletedArgs<RemoteServerInfo> { internal getServerInfoCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpaceCompletedEventHandler(object s, getSpaceCompletedEventArgs e);
    public class getSpaceCompletedEventArgs : SoapCompletedArgs<RemoteSpace> { internal getSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpaceGroupCompletedEventHandler(object s, getSpaceGroupCompletedEventArgs e);
    public class getSpaceGroupCompletedEventArgs : SoapCompletedArgs<RemoteSpaceGroup> { internal getSpaceGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpaceGroupsCompletedEventHandler(object s, getSpaceGroupsCompletedEventArgs e);
    public class getSpaceGroupsCompletedEventArgs : SoapCompletedArgs<RemoteSpaceGroup[]> { internal getSpaceGroupsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpaceLevelPermissionsCompletedEventHandler(object s, getSpaceLevelPermissionsCompletedEventArgs e);
    public class getSpaceLevelPermissionsCompletedEventArgs : SoapCompletedArgs<string[]> { internal getSpaceLevelPermissionsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpaceStatusCompletedEventHandler(object s, getSpaceStatusCompletedEventArgs e);
    public class getSpaceStatusCompletedEventArgs : SoapCompletedArgs<string> { internal getSpaceStatusCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpacesCompletedEventHandler(object s, getSpacesCompletedEventArgs e);
    public class getSpacesCompletedEventArgs : SoapCompletedArgs<RemoteSpaceSummary[]> { internal getSpacesCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpacesContainingContentWithLabelCompletedEventHandler(object s, getSpacesContainingContentWithLabelCompletedEventArgs e);
    public class getSpacesContainingContentWithLabelCompletedEventArgs : SoapCompletedArgs<RemoteSpace[]> { internal getSpacesContainingContentWithLabelCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpacesInGroupCompletedEventHandler(object s, getSpacesInGroupCompletedEventArgs e);
    public class getSpacesInGroupCompletedEventArgs : SoapCompletedArgs<RemoteSpaceSummary[]> { internal getSpacesInGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getSpacesWithLabelCompletedEventHandler(object s, getSpacesWithLabelCompletedEventArgs e);
    public class getSpacesWithLabelCompletedEventArgs : SoapCompletedArgs<RemoteSpace[]> { internal getSpacesWithLabelCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getTopLevelPagesCompletedEventHandler(object s, getTopLevelPagesCompletedEventArgs e);
    public class getTopLevelPagesCompletedEventArgs : SoapCompletedArgs<RemotePageSummary[]> { internal getTopLevelPagesCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getTrashContentsCompletedEventHandler(object s, getTrashContentsCompletedEventArgs e);
    public class getTrashContentsCompletedEventArgs : SoapCompletedArgs<RemoteContentSummaries> { internal getTrashContentsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserCompletedEventHandler(object s, getUserCompletedEventArgs e);
    public class getUserCompletedEventArgs : SoapCompletedArgs<RemoteUser> { internal getUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserByKeyCompletedEventHandler(object s, getUserByKeyCompletedEventArgs e);
    public class getUserByKeyCompletedEventArgs : SoapCompletedArgs<RemoteConfluenceUser> { internal getUserByKeyCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserByNameCompletedEventHandler(object s, getUserByNameCompletedEventArgs e);
    public class getUserByNameCompletedEventArgs : SoapCompletedArgs<RemoteConfluenceUser> { internal getUserByNameCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserGroupsCompletedEventHandler(object s, getUserGroupsCompletedEventArgs e);
    public class getUserGroupsCompletedEventArgs : SoapCompletedArgs<string[]> { internal getUserGroupsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserInformationCompletedEventHandler(object s, getUserInformationCompletedEventArgs e);
    public class getUserInformationCompletedEventArgs : SoapCompletedArgs<RemoteUserInformation> { internal getUserInformationCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserPreferenceBooleanCompletedEventHandler(object s, getUserPreferenceBooleanCompletedEventArgs e);
    public class getUserPreferenceBooleanCompletedEventArgs : SoapCompletedArgs<bool> { internal getUserPreferenceBooleanCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserPreferenceLongCompletedEventHandler(object s, getUserPreferenceLongCompletedEventArgs e);
    /// <summary>
    /// A value-type result: Result unboxes the long from results[0].
    /// </summary>
    public class getUserPreferenceLongCompletedEventArgs : SoapCompletedArgs<long> { internal getUserPreferenceLongCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getUserPreferenceStringCompletedEventHandler(object s, getUserPreferenceStringCompletedEventArgs e);
    public class getUserPreferenceStringCompletedEventArgs : SoapCompletedArgs<string> { internal getUserPreferenceStringCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getWatchersForPageCompletedEventHandler(object s, getWatchersForPageCompletedEventArgs e);
    public class getWatchersForPageCompletedEventArgs : SoapCompletedArgs<RemoteUser[]> { internal getWatchersForPageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void getWatchersForSpaceCompletedEventHandler(object s, getWatchersForSpaceCompletedEventArgs e);
    public class getWatchersForSpaceCompletedEventArgs : SoapCompletedArgs<RemoteUser[]> { internal getWatchersForSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void hasGroupCompletedEventHandler(object s, hasGroupCompletedEventArgs e);
    public class hasGroupCompletedEventArgs : SoapCompletedArgs<bool> { internal hasGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void hasUserCompletedEventHandler(object s, hasUserCompletedEventArgs e);
    public class hasUserCompletedEventArgs : SoapCompletedArgs<bool> { internal hasUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void importSpaceCompletedEventHandler(object s, importSpaceCompletedEventArgs e);
    public class importSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal importSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void installPluginCompletedEventHandler(object s, installPluginCompletedEventArgs e);
    public class installPluginCompletedEventArgs : SoapCompletedArgs<bool> { internal installPluginCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void isActiveUserCompletedEventHandler(object s, isActiveUserCompletedEventArgs e);
    public class isActiveUserCompletedEventArgs : SoapCompletedArgs<bool> { internal isActiveUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void isDarkFeatureEnabledCompletedEventHandler(object s, isDarkFeatureEnabledCompletedEventArgs e);
    public class isDarkFeatureEnabledCompletedEventArgs : SoapCompletedArgs<bool> { internal isDarkFeatureEnabledCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void isPluginEnabledCompletedEventHandler(object s, isPluginEnabledCompletedEventArgs e);
    public class isPluginEnabledCompletedEventArgs : SoapCompletedArgs<bool> { internal isPluginEnabledCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void isPluginInstalledCompletedEventHandler(object s, isPluginInstalledCompletedEventArgs e);
    public class isPluginInstalledCompletedEventArgs : SoapCompletedArgs<bool> { internal isPluginInstalledCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void isWatchingPageCompletedEventHandler(object s, isWatchingPageCompletedEventArgs e);
    public class isWatchingPageCompletedEventArgs : SoapCompletedArgs<bool> { internal isWatchingPageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void isWatchingSpaceCompletedEventHandler(object s, isWatchingSpaceCompletedEventArgs e);
    public class isWatchingSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal isWatchingSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void isWatchingSpaceForTypeCompletedEventHandler(object s, isWatchingSpaceForTypeCompletedEventArgs e);
    public class isWatchingSpaceForTypeCompletedEventArgs : SoapCompletedArgs<bool> { internal isWatchingSpaceForTypeCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void loginCompletedEventHandler(object s, loginCompletedEventArgs e);
    public class loginCompletedEventArgs : SoapCompletedArgs<string> { internal loginCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void logoutCompletedEventHandler(object s, logoutCompletedEventArgs e);
    public class logoutCompletedEventArgs : SoapCompletedArgs<bool> { internal logoutCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void moveAttachmentCompletedEventHandler(object s, moveAttachmentCompletedEventArgs e);
    public class moveAttachmentCompletedEventArgs : SoapCompletedArgs<bool> { internal moveAttachmentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void movePageCompletedEventHandler(object s, movePageCompletedEventArgs e);
    public class movePageCompletedEventArgs : SoapCompletedArgs<bool> { internal movePageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void movePageToTopLevelCompletedEventHandler(object s, movePageToTopLevelCompletedEventArgs e);
    public class movePageToTopLevelCompletedEventArgs : SoapCompletedArgs<bool> { internal movePageToTopLevelCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void performBackupCompletedEventHandler(object s, performBackupCompletedEventArgs e);
    public class performBackupCompletedEventArgs : SoapCompletedArgs<string> { internal performBackupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void purgeFromTrashCompletedEventHandler(object s, purgeFromTrashCompletedEventArgs e);
    public class purgeFromTrashCompletedEventArgs : SoapCompletedArgs<bool> { internal purgeFromTrashCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void reactivateUserCompletedEventHandler(object s, reactivateUserCompletedEventArgs e);
    public class reactivateUserCompletedEventArgs : SoapCompletedArgs<bool> { internal reactivateUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeAllPermissionsForGroupCompletedEventHandler(object s, removeAllPermissionsForGroupCompletedEventArgs e);
    public class removeAllPermissionsForGroupCompletedEventArgs : SoapCompletedArgs<bool> { internal removeAllPermissionsForGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeAnonymousPermissionFromSpaceCompletedEventHandler(object s, removeAnonymousPermissionFromSpaceCompletedEventArgs e);
    public class removeAnonymousPermissionFromSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal removeAnonymousPermissionFromSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeAnonymousUsePermissionCompletedEventHandler(object s, removeAnonymousUsePermissionCompletedEventArgs e);
    public class removeAnonymousUsePermissionCompletedEventArgs : SoapCompletedArgs<bool> { internal removeAnonymousUsePermissionCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeAnonymousViewUserProfilePermissionCompletedEventHandler(object s, removeAnonymousViewUserProfilePermissionCompletedEventArgs e);
    public class removeAnonymousViewUserProfilePermissionCompletedEventArgs : SoapCompletedArgs<bool> { internal removeAnonymousViewUserProfilePermissionCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeAttachmentCompletedEventHandler(object s, removeAttachmentCompletedEventArgs e);
    public class removeAttachmentCompletedEventArgs : SoapCompletedArgs<bool> { internal removeAttachmentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeCommentCompletedEventHandler(object s, removeCommentCompletedEventArgs e);
    public class removeCommentCompletedEventArgs : SoapCompletedArgs<bool> { internal removeCommentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeGlobalPermissionCompletedEventHandler(object s, removeGlobalPermissionCompletedEventArgs e);
    public class removeGlobalPermissionCompletedEventArgs : SoapCompletedArgs<bool> { internal removeGlobalPermissionCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeGroupCompletedEventHandler(object s, removeGroupCompletedEventArgs e);
    public class removeGroupCompletedEventArgs : SoapCompletedArgs<bool> { internal removeGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeLabelByIdCompletedEventHandler(object s, removeLabelByIdCompletedEventArgs e);
    public class removeLabelByIdCompletedEventArgs : SoapCompletedArgs<bool> { internal removeLabelByIdCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeLabelByNameCompletedEventHandler(object s, removeLabelByNameCompletedEventArgs e);
    public class removeLabelByNameCompletedEventArgs : SoapCompletedArgs<bool> { internal removeLabelByNameCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeLabelByNameFromSpaceCompletedEventHandler(object s, removeLabelByNameFromSpaceCompletedEventArgs e);
    public class removeLabelByNameFromSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal removeLabelByNameFromSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeLabelByObjectCompletedEventHandler(object s, removeLabelByObjectCompletedEventArgs e);
    public class removeLabelByObjectCompletedEventArgs : SoapCompletedArgs<bool> { internal removeLabelByObjectCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removePageCompletedEventHandler(object s, removePageCompletedEventArgs e);
    public class removePageCompletedEventArgs : SoapCompletedArgs<bool> { internal removePageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removePageVersionByIdCompletedEventHandler(object s, removePageVersionByIdCompletedEventArgs e);
    public class removePageVersionByIdCompletedEventArgs : SoapCompletedArgs<bool> { internal removePageVersionByIdCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removePageVersionByVersionCompletedEventHandler(object s, removePageVersionByVersionCompletedEventArgs e);
    public class removePageVersionByVersionCompletedEventArgs : SoapCompletedArgs<bool> { internal removePageVersionByVersionCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removePageWatchCompletedEventHandler(object s, removePageWatchCompletedEventArgs e);
    public class removePageWatchCompletedEventArgs : SoapCompletedArgs<bool> { internal removePageWatchCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removePageWatchForUserCompletedEventHandler(object s, removePageWatchForUserCompletedEventArgs e);
    public class removePageWatchForUserCompletedEventArgs : SoapCompletedArgs<bool> { internal removePageWatchForUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removePermissionFromSpaceCompletedEventHandler(object s, removePermissionFromSpaceCompletedEventArgs e);
    public class removePermissionFromSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal removePermissionFromSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeSpaceCompletedEventHandler(object s, removeSpaceCompletedEventArgs e);
    public class removeSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal removeSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeSpaceGroupCompletedEventHandler(object s, removeSpaceGroupCompletedEventArgs e);
    public class removeSpaceGroupCompletedEventArgs : SoapCompletedArgs<bool> { internal removeSpaceGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeSpaceWatchCompletedEventHandler(object s, removeSpaceWatchCompletedEventArgs e);
    public class removeSpaceWatchCompletedEventArgs : SoapCompletedArgs<bool> { internal removeSpaceWatchCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeUserCompletedEventHandler(object s, removeUserCompletedEventArgs e);
    public class removeUserCompletedEventArgs : SoapCompletedArgs<bool> { internal removeUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void removeUserFromGroupCompletedEventHandler(object s, removeUserFromGroupCompletedEventArgs e);
    public class removeUserFromGroupCompletedEventArgs : SoapCompletedArgs<bool> { internal removeUserFromGroupCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void renameUserCompletedEventHandler(object s, renameUserCompletedEventArgs e);
    public class renameUserCompletedEventArgs : SoapCompletedArgs<bool> { internal renameUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void renameUsersCompletedEventHandler(object s, renameUsersCompletedEventArgs e);
    public class renameUsersCompletedEventArgs : SoapCompletedArgs<string[]> { internal renameUsersCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void renderContentCompletedEventHandler(object s, renderContentCompletedEventArgs e);
    public class renderContentCompletedEventArgs : SoapCompletedArgs<string> { internal renderContentCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void renderContent1CompletedEventHandler(object s, renderContent1CompletedEventArgs e);
    public class renderContent1CompletedEventArgs : SoapCompletedArgs<string> { internal renderContent1CompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void searchCompletedEventHandler(object s, searchCompletedEventArgs e);
    public class searchCompletedEventArgs : SoapCompletedArgs<RemoteSearchResult[]> { internal searchCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void search1CompletedEventHandler(object s, search1CompletedEventArgs e);
    public class search1CompletedEventArgs : SoapCompletedArgs<RemoteSearchResult[]> { internal search1CompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setContentPermissionsCompletedEventHandler(object s, setContentPermissionsCompletedEventArgs e);
    public class setContentPermissionsCompletedEventArgs : SoapCompletedArgs<bool> { internal setContentPermissionsCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setEnableAnonymousAccessCompletedEventHandler(object s, setEnableAnonymousAccessCompletedEventArgs e);
    public class setEnableAnonymousAccessCompletedEventArgs : SoapCompletedArgs<bool> { internal setEnableAnonymousAccessCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setEnableWysiwygCompletedEventHandler(object s, setEnableWysiwygCompletedEventArgs e);
    public class setEnableWysiwygCompletedEventArgs : SoapCompletedArgs<bool> { internal setEnableWysiwygCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setSpaceStatusCompletedEventHandler(object s, setSpaceStatusCompletedEventArgs e);
    public class setSpaceStatusCompletedEventArgs : SoapCompletedArgs<bool> { internal setSpaceStatusCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setUserInformationCompletedEventHandler(object s, setUserInformationCompletedEventArgs e);
    public class setUserInformationCompletedEventArgs : SoapCompletedArgs<bool> { internal setUserInformationCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setUserPreferenceBooleanCompletedEventHandler(object s, setUserPreferenceBooleanCompletedEventArgs e);
    public class setUserPreferenceBooleanCompletedEventArgs : SoapCompletedArgs<bool> { internal setUserPreferenceBooleanCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setUserPreferenceLongCompletedEventHandler(object s, setUserPreferenceLongCompletedEventArgs e);
    /// <summary>
    /// Each setter reports only a bool, whatever type of preference it writes.
    /// </summary>
    public class setUserPreferenceLongCompletedEventArgs : SoapCompletedArgs<bool> { internal setUserPreferenceLongCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void setUserPreferenceStringCompletedEventHandler(object s, setUserPreferenceStringCompletedEventArgs e);
    public class setUserPreferenceStringCompletedEventArgs : SoapCompletedArgs<bool> { internal setUserPreferenceStringCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void storeBlogEntryCompletedEventHandler(object s, storeBlogEntryCompletedEventArgs e);
    public class storeBlogEntryCompletedEventArgs : SoapCompletedArgs<RemoteBlogEntry> { internal storeBlogEntryCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void storePageCompletedEventHandler(object s, storePageCompletedEventArgs e);
    public class storePageCompletedEventArgs : SoapCompletedArgs<RemotePage> { internal storePageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void storeSpaceCompletedEventHandler(object s, storeSpaceCompletedEventArgs e);
    public class storeSpaceCompletedEventArgs : SoapCompletedArgs<RemoteSpace> { internal storeSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void updatePageCompletedEventHandler(object s, updatePageCompletedEventArgs e);
    public class updatePageCompletedEventArgs : SoapCompletedArgs<RemotePage> { internal updatePageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void watchPageCompletedEventHandler(object s, watchPageCompletedEventArgs e);
    public class watchPageCompletedEventArgs : SoapCompletedArgs<bool> { internal watchPageCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void watchPageForUserCompletedEventHandler(object s, watchPageForUserCompletedEventArgs e);
    public class watchPageForUserCompletedEventArgs : SoapCompletedArgs<bool> { internal watchPageForUserCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public delegate void watchSpaceCompletedEventHandler(object s, watchSpaceCompletedEventArgs e);
    public class watchSpaceCompletedEventArgs : SoapCompletedArgs<bool> { internal watchSpaceCompletedEventArgs(object[] r, E e, bool c, object s) : base(r, e, c, s) { } }
    public partial class ConfluenceSoapServiceService {
        private bool IsLocalFileSystemWebService(string url) {
            if (string.IsNullOrEmpty(url)) return false;
            var wsUri = new System.Uri(url);
            return wsUri.Port >= 1024 && string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0;
        }
    }
}
