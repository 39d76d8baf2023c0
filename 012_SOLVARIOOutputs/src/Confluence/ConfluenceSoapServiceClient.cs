namespace Confluence {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class ConfluenceSoapServiceClient : System.ServiceModel.ClientBase<Confluence.ConfluenceSoapService>, Confluence.ConfluenceSoapService {
        public ConfluenceSoapServiceClient() {
        }
        
        public ConfluenceSoapServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ConfluenceSoapServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public ConfluenceSoapServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }

        public ConfluenceSoapServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getPermissionsResponse Confluence.ConfluenceSoapService.getPermissions(Confluence.getPermissionsRequest request) {
            return base.Channel.getPermissions(request);
        }
        
        public string[] getPermissions(string in0, string in1) {
            Confluence.getPermissionsRequest inValue = new Confluence.getPermissionsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getPermissionsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getPermissions(inValue);
            return retVal.getPermissionsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.searchResponse Confluence.ConfluenceSoapService.search(Confluence.searchRequest request) {
            return base.Channel.search(request);
        }
        
        public Confluence.RemoteSearchResult[] search(string in0, string in1, Confluence.Map in2, int in3) {
            Confluence.searchRequest inValue = new Confluence.searchRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.searchResponse retVal = ((Confluence.ConfluenceSoapService)(this)).search(inValue);
            return retVal.searchReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpaceResponse Confluence.ConfluenceSoapService.getSpace(Confluence.getSpaceRequest request) {
            return base.Channel.getSpace(request);
        }
        
        public Confluence.RemoteSpace getSpace(string in0, string in1) {
            Confluence.getSpaceRequest inValue = new Confluence.getSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpace(inValue);
            return retVal.getSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getCommentResponse Confluence.ConfluenceSoapService.getComment(Confluence.getCommentRequest request) {
            return base.Channel.getComment(request);
        }
        
        public Confluence.RemoteComment getComment(string in0, long in1) {
            Confluence.getCommentRequest inValue = new Confluence.getCommentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getCommentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getComment(inValue);
            return retVal.getCommentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getServerInfoResponse Confluence.ConfluenceSoapService.getServerInfo(Confluence.getServerInfoRequest request) {
            return base.Channel.getServerInfo(request);
        }
        
        public Confluence.RemoteServerInfo getServerInfo(string in0) {
            Confluence.getServerInfoRequest inValue = new Confluence.getServerInfoRequest();
            inValue.in0 = in0;
            Confluence.getServerInfoResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getServerInfo(inValue);
            return retVal.getServerInfoReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getChildrenResponse Confluence.ConfluenceSoapService.getChildren(Confluence.getChildrenRequest request) {
            return base.Channel.getChildren(request);
        }
        
        public Confluence.RemotePageSummary[] getChildren(string in0, long in1) {
            Confluence.getChildrenRequest inValue = new Confluence.getChildrenRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getChildrenResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getChildren(inValue);
            return retVal.getChildrenReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getUserResponse Confluence.ConfluenceSoapService.getUser(Confluence.getUserRequest request) {
            return base.Channel.getUser(request);
        }
        
        public Confluence.RemoteUser getUser(string in0, string in1) {
            Confluence.getUserRequest inValue = new Confluence.getUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getUser(inValue);
            return retVal.getUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.loginResponse Confluence.ConfluenceSoapService.login(Confluence.loginRequest request) {
            return base.Channel.login(request);
        }
        
        public string login(string in0, string in1) {
            Confluence.loginRequest inValue = new Confluence.loginRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.loginResponse retVal = ((Confluence.ConfluenceSoapService)(this)).login(inValue);
            return retVal.loginReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getPageResponse Confluence.ConfluenceSoapService.getPage(Confluence.getPageRequest request) {
            return base.Channel.getPage(request);
        }
        
        public Confluence.RemotePage getPage(string in0, string in1, string in2) {
            Confluence.getPageRequest inValue = new Confluence.getPageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getPageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getPage(inValue);
            return retVal.getPageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.isPluginEnabledResponse Confluence.ConfluenceSoapService.isPluginEnabled(Confluence.isPluginEnabledRequest request) {
            return base.Channel.isPluginEnabled(request);
        }
        
        public bool isPluginEnabled(string in0, string in1) {
            Confluence.isPluginEnabledRequest inValue = new Confluence.isPluginEnabledRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.isPluginEnabledResponse retVal = ((Confluence.ConfluenceSoapService)(this)).isPluginEnabled(inValue);
            return retVal.isPluginEnabledReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getClusterInformationResponse Confluence.ConfluenceSoapService.getClusterInformation(Confluence.getClusterInformationRequest request) {
            return base.Channel.getClusterInformation(request);
        }
        
        public Confluence.RemoteClusterInformation getClusterInformation(string in0) {
            Confluence.getClusterInformationRequest inValue = new Confluence.getClusterInformationRequest();
            inValue.in0 = in0;
            Confluence.getClusterInformationResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getClusterInformation(inValue);
            return retVal.getClusterInformationReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getAttachmentsResponse Confluence.ConfluenceSoapService.getAttachments(Confluence.getAttachmentsRequest request) {
            return base.Channel.getAttachments(request);
        }
        
        public Confluence.RemoteAttachment[] getAttachments(string in0, long in1) {
            Confluence.getAttachmentsRequest inValue = new Confluence.getAttachmentsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getAttachmentsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getAttachments(inValue);
            return retVal.getAttachmentsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addAttachmentResponse Confluence.ConfluenceSoapService.addAttachment(Confluence.addAttachmentRequest request) {
            return base.Channel.addAttachment(request);
        }
        
        public Confluence.RemoteAttachment addAttachment(string in0, Confluence.RemoteAttachment in1, byte[] in2) {
            Confluence.addAttachmentRequest inValue = new Confluence.addAttachmentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addAttachmentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addAttachment(inValue);
            return retVal.addAttachmentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeAttachmentResponse Confluence.ConfluenceSoapService.removeAttachment(Confluence.removeAttachmentRequest request) {
            return base.Channel.removeAttachment(request);
        }
        
        public bool removeAttachment(string in0, long in1, string in2) {
            Confluence.removeAttachmentRequest inValue = new Confluence.removeAttachmentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeAttachmentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeAttachment(inValue);
            return retVal.removeAttachmentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getContentPermissionSetResponse Confluence.ConfluenceSoapService.getContentPermissionSet(Confluence.getContentPermissionSetRequest request) {
            return base.Channel.getContentPermissionSet(request);
        }
        
        public Confluence.RemoteContentPermissionSet getContentPermissionSet(string in0, long in1, string in2) {
            Confluence.getContentPermissionSetRequest inValue = new Confluence.getContentPermissionSetRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getContentPermissionSetResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getContentPermissionSet(inValue);
            return retVal.getContentPermissionSetReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getContentPermissionSetsResponse Confluence.ConfluenceSoapService.getContentPermissionSets(Confluence.getContentPermissionSetsRequest request) {
            return base.Channel.getContentPermissionSets(request);
        }
        
        public Confluence.RemoteContentPermissionSet[] getContentPermissionSets(string in0, long in1) {
            Confluence.getContentPermissionSetsRequest inValue = new Confluence.getContentPermissionSetsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getContentPermissionSetsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getContentPermissionSets(inValue);
            return retVal.getContentPermissionSetsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getCommentsResponse Confluence.ConfluenceSoapService.getComments(Confluence.getCommentsRequest request) {
            return base.Channel.getComments(request);
        }
        
        public Confluence.RemoteComment[] getComments(string in0, long in1) {
            Confluence.getCommentsRequest inValue = new Confluence.getCommentsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getCommentsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getComments(inValue);
            return retVal.getCommentsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addCommentResponse Confluence.ConfluenceSoapService.addComment(Confluence.addCommentRequest request) {
            return base.Channel.addComment(request);
        }
        
        public Confluence.RemoteComment addComment(string in0, Confluence.RemoteComment in1) {
            Confluence.addCommentRequest inValue = new Confluence.addCommentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.addCommentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addComment(inValue);
            return retVal.addCommentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeCommentResponse Confluence.ConfluenceSoapService.removeComment(Confluence.removeCommentRequest request) {
            return base.Channel.removeComment(request);
        }
        
        public bool removeComment(string in0, long in1) {
            Confluence.removeCommentRequest inValue = new Confluence.removeCommentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.removeCommentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeComment(inValue);
            return retVal.removeCommentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getDescendentsResponse Confluence.ConfluenceSoapService.getDescendents(Confluence.getDescendentsRequest request) {
            return base.Channel.getDescendents(request);
        }
        
        public Confluence.RemotePageSummary[] getDescendents(string in0, long in1) {
            Confluence.getDescendentsRequest inValue = new Confluence.getDescendentsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getDescendentsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getDescendents(inValue);
            return retVal.getDescendentsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getAncestorsResponse Confluence.ConfluenceSoapService.getAncestors(Confluence.getAncestorsRequest request) {
            return base.Channel.getAncestors(request);
        }
        
        public Confluence.RemotePageSummary[] getAncestors(string in0, long in1) {
            Confluence.getAncestorsRequest inValue = new Confluence.getAncestorsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getAncestorsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getAncestors(inValue);
            return retVal.getAncestorsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.logoutResponse Confluence.ConfluenceSoapService.logout(Confluence.logoutRequest request) {
            return base.Channel.logout(request);
        }
        
        public bool logout(string in0) {
            Confluence.logoutRequest inValue = new Confluence.logoutRequest();
            inValue.in0 = in0;
            Confluence.logoutResponse retVal = ((Confluence.ConfluenceSoapService)(this)).logout(inValue);
            return retVal.logoutReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getAttachmentResponse Confluence.ConfluenceSoapService.getAttachment(Confluence.getAttachmentRequest request) {
            return base.Channel.getAttachment(request);
        }
        
        public Confluence.RemoteAttachment getAttachment(string in0, long in1, string in2, int in3) {
            Confluence.getAttachmentRequest inValue = new Confluence.getAttachmentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.getAttachmentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getAttachment(inValue);
            return retVal.getAttachmentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addUserResponse Confluence.ConfluenceSoapService.addUser(Confluence.addUserRequest request) {
            return base.Channel.addUser(request);
        }
        
        public void addUser(string in0, Confluence.RemoteUser in1, string in2) {
            Confluence.addUserRequest inValue = new Confluence.addUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            ((Confluence.ConfluenceSoapService)(this)).addUser(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getRelatedLabelsResponse Confluence.ConfluenceSoapService.getRelatedLabels(Confluence.getRelatedLabelsRequest request) {
            return base.Channel.getRelatedLabels(request);
        }
        
        public Confluence.RemoteLabel[] getRelatedLabels(string in0, string in1, int in2) {
            Confluence.getRelatedLabelsRequest inValue = new Confluence.getRelatedLabelsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getRelatedLabelsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getRelatedLabels(inValue);
            return retVal.getRelatedLabelsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpacesResponse Confluence.ConfluenceSoapService.getSpaces(Confluence.getSpacesRequest request) {
            return base.Channel.getSpaces(request);
        }
        
        public Confluence.RemoteSpaceSummary[] getSpaces(string in0) {
            Confluence.getSpacesRequest inValue = new Confluence.getSpacesRequest();
            inValue.in0 = in0;
            Confluence.getSpacesResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpaces(inValue);
            return retVal.getSpacesReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpaceGroupResponse Confluence.ConfluenceSoapService.getSpaceGroup(Confluence.getSpaceGroupRequest request) {
            return base.Channel.getSpaceGroup(request);
        }
        
        public Confluence.RemoteSpaceGroup getSpaceGroup(string in0, string in1) {
            Confluence.getSpaceGroupRequest inValue = new Confluence.getSpaceGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getSpaceGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpaceGroup(inValue);
            return retVal.getSpaceGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpaceGroupsResponse Confluence.ConfluenceSoapService.getSpaceGroups(Confluence.getSpaceGroupsRequest request) {
            return base.Channel.getSpaceGroups(request);
        }
        
        public Confluence.RemoteSpaceGroup[] getSpaceGroups(string in0) {
            Confluence.getSpaceGroupsRequest inValue = new Confluence.getSpaceGroupsRequest();
            inValue.in0 = in0;
            Confluence.getSpaceGroupsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpaceGroups(inValue);
            return retVal.getSpaceGroupsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeSpaceResponse Confluence.ConfluenceSoapService.removeSpace(Confluence.removeSpaceRequest request) {
            return base.Channel.removeSpace(request);
        }
        
        public bool removeSpace(string in0, string in1) {
            Confluence.removeSpaceRequest inValue = new Confluence.removeSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.removeSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeSpace(inValue);
            return retVal.removeSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getPagesResponse Confluence.ConfluenceSoapService.getPages(Confluence.getPagesRequest request) {
            return base.Channel.getPages(request);
        }
        
        public Confluence.RemotePageSummary[] getPages(string in0, string in1) {
            Confluence.getPagesRequest inValue = new Confluence.getPagesRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getPagesResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getPages(inValue);
            return retVal.getPagesReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getGroupsResponse Confluence.ConfluenceSoapService.getGroups(Confluence.getGroupsRequest request) {
            return base.Channel.getGroups(request);
        }
        
        public string[] getGroups(string in0) {
            Confluence.getGroupsRequest inValue = new Confluence.getGroupsRequest();
            inValue.in0 = in0;
            Confluence.getGroupsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getGroups(inValue);
            return retVal.getGroupsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getPagePermissionsResponse Confluence.ConfluenceSoapService.getPagePermissions(Confluence.getPagePermissionsRequest request) {
            return base.Channel.getPagePermissions(request);
        }
        
        public Confluence.RemotePermission[] getPagePermissions(string in0, long in1) {
            Confluence.getPagePermissionsRequest inValue = new Confluence.getPagePermissionsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getPagePermissionsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getPagePermissions(inValue);
            return retVal.getPagePermissionsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.setContentPermissionsResponse Confluence.ConfluenceSoapService.setContentPermissions(Confluence.setContentPermissionsRequest request) {
            return base.Channel.setContentPermissions(request);
        }
        
        public bool setContentPermissions(string in0, long in1, string in2, Confluence.RemoteContentPermission[] in3) {
            Confluence.setContentPermissionsRequest inValue = new Confluence.setContentPermissionsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.setContentPermissionsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).setContentPermissions(inValue);
            return retVal.setContentPermissionsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.moveAttachmentResponse Confluence.ConfluenceSoapService.moveAttachment(Confluence.moveAttachmentRequest request) {
            return base.Channel.moveAttachment(request);
        }
        
        public bool moveAttachment(string in0, long in1, string in2, long in3, string in4) {
            Confluence.moveAttachmentRequest inValue = new Confluence.moveAttachmentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            inValue.in4 = in4;
            Confluence.moveAttachmentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).moveAttachment(inValue);
            return retVal.moveAttachmentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.editCommentResponse Confluence.ConfluenceSoapService.editComment(Confluence.editCommentRequest request) {
            return base.Channel.editComment(request);
        }
        
        public Confluence.RemoteComment editComment(string in0, Confluence.RemoteComment in1) {
            Confluence.editCommentRequest inValue = new Confluence.editCommentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.editCommentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).editComment(inValue);
            return retVal.editCommentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getTopLevelPagesResponse Confluence.ConfluenceSoapService.getTopLevelPages(Confluence.getTopLevelPagesRequest request) {
            return base.Channel.getTopLevelPages(request);
        }
        
        public Confluence.RemotePageSummary[] getTopLevelPages(string in0, string in1) {
            Confluence.getTopLevelPagesRequest inValue = new Confluence.getTopLevelPagesRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getTopLevelPagesResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getTopLevelPages(inValue);
            return retVal.getTopLevelPagesReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getAttachmentDataResponse Confluence.ConfluenceSoapService.getAttachmentData(Confluence.getAttachmentDataRequest request) {
            return base.Channel.getAttachmentData(request);
        }
        
        public byte[] getAttachmentData(string in0, long in1, string in2, int in3) {
            Confluence.getAttachmentDataRequest inValue = new Confluence.getAttachmentDataRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.getAttachmentDataResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getAttachmentData(inValue);
            return retVal.getAttachmentDataReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.isWatchingSpaceResponse Confluence.ConfluenceSoapService.isWatchingSpace(Confluence.isWatchingSpaceRequest request) {
            return base.Channel.isWatchingSpace(request);
        }
        
        public bool isWatchingSpace(string in0, string in1, string in2) {
            Confluence.isWatchingSpaceRequest inValue = new Confluence.isWatchingSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.isWatchingSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).isWatchingSpace(inValue);
            return retVal.isWatchingSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.isWatchingPageResponse Confluence.ConfluenceSoapService.isWatchingPage(Confluence.isWatchingPageRequest request) {
            return base.Channel.isWatchingPage(request);
        }
        
        public bool isWatchingPage(string in0, long in1, string in2) {
            Confluence.isWatchingPageRequest inValue = new Confluence.isWatchingPageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.isWatchingPageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).isWatchingPage(inValue);
            return retVal.isWatchingPageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getTrashContentsResponse Confluence.ConfluenceSoapService.getTrashContents(Confluence.getTrashContentsRequest request) {
            return base.Channel.getTrashContents(request);
        }
        
        public Confluence.RemoteContentSummaries getTrashContents(string in0, string in1, int in2, int in3) {
            Confluence.getTrashContentsRequest inValue = new Confluence.getTrashContentsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.getTrashContentsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getTrashContents(inValue);
            return retVal.getTrashContentsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.emptyTrashResponse Confluence.ConfluenceSoapService.emptyTrash(Confluence.emptyTrashRequest request) {
            return base.Channel.emptyTrash(request);
        }
        
        public bool emptyTrash(string in0, string in1) {
            Confluence.emptyTrashRequest inValue = new Confluence.emptyTrashRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.emptyTrashResponse retVal = ((Confluence.ConfluenceSoapService)(this)).emptyTrash(inValue);
            return retVal.emptyTrashReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeUserResponse Confluence.ConfluenceSoapService.removeUser(Confluence.removeUserRequest request) {
            return base.Channel.removeUser(request);
        }
        
        public bool removeUser(string in0, string in1) {
            Confluence.removeUserRequest inValue = new Confluence.removeUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.removeUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeUser(inValue);
            return retVal.removeUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.deactivateUserResponse Confluence.ConfluenceSoapService.deactivateUser(Confluence.deactivateUserRequest request) {
            return base.Channel.deactivateUser(request);
        }
        
        public bool deactivateUser(string in0, string in1) {
            Confluence.deactivateUserRequest inValue = new Confluence.deactivateUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.deactivateUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).deactivateUser(inValue);
            return retVal.deactivateUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.reactivateUserResponse Confluence.ConfluenceSoapService.reactivateUser(Confluence.reactivateUserRequest request) {
            return base.Channel.reactivateUser(request);
        }
        
        public bool reactivateUser(string in0, string in1) {
            Confluence.reactivateUserRequest inValue = new Confluence.reactivateUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.reactivateUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).reactivateUser(inValue);
            return retVal.reactivateUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeGroupResponse Confluence.ConfluenceSoapService.removeGroup(Confluence.removeGroupRequest request) {
            return base.Channel.removeGroup(request);
        }
        
        public bool removeGroup(string in0, string in1, string in2) {
            Confluence.removeGroupRequest inValue = new Confluence.removeGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeGroup(inValue);
            return retVal.removeGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addSpaceResponse Confluence.ConfluenceSoapService.addSpace(Confluence.addSpaceRequest request) {
            return base.Channel.addSpace(request);
        }
        
        public Confluence.RemoteSpace addSpace(string in0, Confluence.RemoteSpace in1) {
            Confluence.addSpaceRequest inValue = new Confluence.addSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.addSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addSpace(inValue);
            return retVal.addSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getRecentlyUsedLabelsResponse Confluence.ConfluenceSoapService.getRecentlyUsedLabels(Confluence.getRecentlyUsedLabelsRequest request) {
            return base.Channel.getRecentlyUsedLabels(request);
        }
        
        public Confluence.RemoteLabel[] getRecentlyUsedLabels(string in0, int in1) {
            Confluence.getRecentlyUsedLabelsRequest inValue = new Confluence.getRecentlyUsedLabelsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getRecentlyUsedLabelsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getRecentlyUsedLabels(inValue);
            return retVal.getRecentlyUsedLabelsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getRecentlyUsedLabelsInSpaceResponse Confluence.ConfluenceSoapService.getRecentlyUsedLabelsInSpace(Confluence.getRecentlyUsedLabelsInSpaceRequest request) {
            return base.Channel.getRecentlyUsedLabelsInSpace(request);
        }
        
        public Confluence.RemoteLabel[] getRecentlyUsedLabelsInSpace(string in0, string in1, int in2) {
            Confluence.getRecentlyUsedLabelsInSpaceRequest inValue = new Confluence.getRecentlyUsedLabelsInSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getRecentlyUsedLabelsInSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getRecentlyUsedLabelsInSpace(inValue);
            return retVal.getRecentlyUsedLabelsInSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getMostPopularLabelsResponse Confluence.ConfluenceSoapService.getMostPopularLabels(Confluence.getMostPopularLabelsRequest request) {
            return base.Channel.getMostPopularLabels(request);
        }
        
        public Confluence.RemoteLabel[] getMostPopularLabels(string in0, int in1) {
            Confluence.getMostPopularLabelsRequest inValue = new Confluence.getMostPopularLabelsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getMostPopularLabelsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getMostPopularLabels(inValue);
            return retVal.getMostPopularLabelsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getMostPopularLabelsInSpaceResponse Confluence.ConfluenceSoapService.getMostPopularLabelsInSpace(Confluence.getMostPopularLabelsInSpaceRequest request) {
            return base.Channel.getMostPopularLabelsInSpace(request);
        }
        
        public Confluence.RemoteLabel[] getMostPopularLabelsInSpace(string in0, string in1, int in2) {
            Confluence.getMostPopularLabelsInSpaceRequest inValue = new Confluence.getMostPopularLabelsInSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getMostPopularLabelsInSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getMostPopularLabelsInSpace(inValue);
            return retVal.getMostPopularLabelsInSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addGroupResponse Confluence.ConfluenceSoapService.addGroup(Confluence.addGroupRequest request) {
            return base.Channel.addGroup(request);
        }
        
        public bool addGroup(string in0, string in1) {
            Confluence.addGroupRequest inValue = new Confluence.addGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.addGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addGroup(inValue);
            return retVal.addGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addUserToGroupResponse Confluence.ConfluenceSoapService.addUserToGroup(Confluence.addUserToGroupRequest request) {
            return base.Channel.addUserToGroup(request);
        }
        
        public bool addUserToGroup(string in0, string in1, string in2) {
            Confluence.addUserToGroupRequest inValue = new Confluence.addUserToGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addUserToGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addUserToGroup(inValue);
            return retVal.addUserToGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.installPluginResponse Confluence.ConfluenceSoapService.installPlugin(Confluence.installPluginRequest request) {
            return base.Channel.installPlugin(request);
        }
        
        public bool installPlugin(string in0, string in1, byte[] in2) {
            Confluence.installPluginRequest inValue = new Confluence.installPluginRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.installPluginResponse retVal = ((Confluence.ConfluenceSoapService)(this)).installPlugin(inValue);
            return retVal.installPluginReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.setEnableWysiwygResponse Confluence.ConfluenceSoapService.setEnableWysiwyg(Confluence.setEnableWysiwygRequest request) {
            return base.Channel.setEnableWysiwyg(request);
        }
        
        public bool setEnableWysiwyg(string in0, bool in1) {
            Confluence.setEnableWysiwygRequest inValue = new Confluence.setEnableWysiwygRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.setEnableWysiwygResponse retVal = ((Confluence.ConfluenceSoapService)(this)).setEnableWysiwyg(inValue);
            return retVal.setEnableWysiwygReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getLabelsByDetailResponse Confluence.ConfluenceSoapService.getLabelsByDetail(Confluence.getLabelsByDetailRequest request) {
            return base.Channel.getLabelsByDetail(request);
        }
        
        public Confluence.RemoteLabel[] getLabelsByDetail(string in0, string in1, string in2, string in3, string in4) {
            Confluence.getLabelsByDetailRequest inValue = new Confluence.getLabelsByDetailRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            inValue.in4 = in4;
            Confluence.getLabelsByDetailResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getLabelsByDetail(inValue);
            return retVal.getLabelsByDetailReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getRelatedLabelsInSpaceResponse Confluence.ConfluenceSoapService.getRelatedLabelsInSpace(Confluence.getRelatedLabelsInSpaceRequest request) {
            return base.Channel.getRelatedLabelsInSpace(request);
        }
        
        public Confluence.RemoteLabel[] getRelatedLabelsInSpace(string in0, string in1, string in2, int in3) {
            Confluence.getRelatedLabelsInSpaceRequest inValue = new Confluence.getRelatedLabelsInSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.getRelatedLabelsInSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getRelatedLabelsInSpace(inValue);
            return retVal.getRelatedLabelsInSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpacesContainingContentWithLabelResponse Confluence.ConfluenceSoapService.getSpacesContainingContentWithLabel(Confluence.getSpacesContainingContentWithLabelRequest request) {
            return base.Channel.getSpacesContainingContentWithLabel(request);
        }
        
        public Confluence.RemoteSpace[] getSpacesContainingContentWithLabel(string in0, string in1) {
            Confluence.getSpacesContainingContentWithLabelRequest inValue = new Confluence.getSpacesContainingContentWithLabelRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getSpacesContainingContentWithLabelResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpacesContainingContentWithLabel(inValue);
            return retVal.getSpacesContainingContentWithLabelReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpacesWithLabelResponse Confluence.ConfluenceSoapService.getSpacesWithLabel(Confluence.getSpacesWithLabelRequest request) {
            return base.Channel.getSpacesWithLabel(request);
        }
        
        public Confluence.RemoteSpace[] getSpacesWithLabel(string in0, string in1) {
            Confluence.getSpacesWithLabelRequest inValue = new Confluence.getSpacesWithLabelRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getSpacesWithLabelResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpacesWithLabel(inValue);
            return retVal.getSpacesWithLabelReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeAllPermissionsForGroupResponse Confluence.ConfluenceSoapService.removeAllPermissionsForGroup(Confluence.removeAllPermissionsForGroupRequest request) {
            return base.Channel.removeAllPermissionsForGroup(request);
        }
        
        public bool removeAllPermissionsForGroup(string in0, string in1) {
            Confluence.removeAllPermissionsForGroupRequest inValue = new Confluence.removeAllPermissionsForGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.removeAllPermissionsForGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeAllPermissionsForGroup(inValue);
            return retVal.removeAllPermissionsForGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getPermissionsForUserResponse Confluence.ConfluenceSoapService.getPermissionsForUser(Confluence.getPermissionsForUserRequest request) {
            return base.Channel.getPermissionsForUser(request);
        }
        
        public string[] getPermissionsForUser(string in0, string in1, string in2) {
            Confluence.getPermissionsForUserRequest inValue = new Confluence.getPermissionsForUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getPermissionsForUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getPermissionsForUser(inValue);
            return retVal.getPermissionsForUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeSpaceGroupResponse Confluence.ConfluenceSoapService.removeSpaceGroup(Confluence.removeSpaceGroupRequest request) {
            return base.Channel.removeSpaceGroup(request);
        }
        
        public bool removeSpaceGroup(string in0, string in1) {
            Confluence.removeSpaceGroupRequest inValue = new Confluence.removeSpaceGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.removeSpaceGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeSpaceGroup(inValue);
            return retVal.removeSpaceGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.movePageToTopLevelResponse Confluence.ConfluenceSoapService.movePageToTopLevel(Confluence.movePageToTopLevelRequest request) {
            return base.Channel.movePageToTopLevel(request);
        }
        
        public bool movePageToTopLevel(string in0, long in1, string in2) {
            Confluence.movePageToTopLevelRequest inValue = new Confluence.movePageToTopLevelRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.movePageToTopLevelResponse retVal = ((Confluence.ConfluenceSoapService)(this)).movePageToTopLevel(inValue);
            return retVal.movePageToTopLevelReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.renderContentResponse Confluence.ConfluenceSoapService.renderContent(Confluence.renderContentRequest request) {
            return base.Channel.renderContent(request);
        }
        
        public string renderContent(string in0, string in1, long in2, string in3, Confluence.Map in4) {
            Confluence.renderContentRequest inValue = new Confluence.renderContentRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            inValue.in4 = in4;
            Confluence.renderContentResponse retVal = ((Confluence.ConfluenceSoapService)(this)).renderContent(inValue);
            return retVal.renderContentReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.exportSpaceResponse Confluence.ConfluenceSoapService.exportSpace(Confluence.exportSpaceRequest request) {
            return base.Channel.exportSpace(request);
        }
        
        public string exportSpace(string in0, string in1, string in2) {
            Confluence.exportSpaceRequest inValue = new Confluence.exportSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.exportSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).exportSpace(inValue);
            return retVal.exportSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeUserFromGroupResponse Confluence.ConfluenceSoapService.removeUserFromGroup(Confluence.removeUserFromGroupRequest request) {
            return base.Channel.removeUserFromGroup(request);
        }
        
        public bool removeUserFromGroup(string in0, string in1, string in2) {
            Confluence.removeUserFromGroupRequest inValue = new Confluence.removeUserFromGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeUserFromGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeUserFromGroup(inValue);
            return retVal.removeUserFromGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.hasUserResponse Confluence.ConfluenceSoapService.hasUser(Confluence.hasUserRequest request) {
            return base.Channel.hasUser(request);
        }
        
        public bool hasUser(string in0, string in1) {
            Confluence.hasUserRequest inValue = new Confluence.hasUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.hasUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).hasUser(inValue);
            return retVal.hasUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getUserGroupsResponse Confluence.ConfluenceSoapService.getUserGroups(Confluence.getUserGroupsRequest request) {
            return base.Channel.getUserGroups(request);
        }
        
        public string[] getUserGroups(string in0, string in1) {
            Confluence.getUserGroupsRequest inValue = new Confluence.getUserGroupsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getUserGroupsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getUserGroups(inValue);
            return retVal.getUserGroupsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.isPluginInstalledResponse Confluence.ConfluenceSoapService.isPluginInstalled(Confluence.isPluginInstalledRequest request) {
            return base.Channel.isPluginInstalled(request);
        }
        
        public bool isPluginInstalled(string in0, string in1) {
            Confluence.isPluginInstalledRequest inValue = new Confluence.isPluginInstalledRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.isPluginInstalledResponse retVal = ((Confluence.ConfluenceSoapService)(this)).isPluginInstalled(inValue);
            return retVal.isPluginInstalledReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getPageSummaryResponse Confluence.ConfluenceSoapService.getPageSummary(Confluence.getPageSummaryRequest request) {
            return base.Channel.getPageSummary(request);
        }
        
        public Confluence.RemotePageSummary getPageSummary(string in0, string in1, string in2) {
            Confluence.getPageSummaryRequest inValue = new Confluence.getPageSummaryRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getPageSummaryResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getPageSummary(inValue);
            return retVal.getPageSummaryReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getPageHistoryResponse Confluence.ConfluenceSoapService.getPageHistory(Confluence.getPageHistoryRequest request) {
            return base.Channel.getPageHistory(request);
        }
        
        public Confluence.RemotePageHistory[] getPageHistory(string in0, long in1) {
            Confluence.getPageHistoryRequest inValue = new Confluence.getPageHistoryRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getPageHistoryResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getPageHistory(inValue);
            return retVal.getPageHistoryReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.movePageResponse Confluence.ConfluenceSoapService.movePage(Confluence.movePageRequest request) {
            return base.Channel.movePage(request);
        }
        
        public bool movePage(string in0, long in1, long in2, string in3) {
            Confluence.movePageRequest inValue = new Confluence.movePageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.movePageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).movePage(inValue);
            return retVal.movePageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removePageResponse Confluence.ConfluenceSoapService.removePage(Confluence.removePageRequest request) {
            return base.Channel.removePage(request);
        }
        
        public bool removePage(string in0, long in1) {
            Confluence.removePageRequest inValue = new Confluence.removePageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.removePageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removePage(inValue);
            return retVal.removePageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.storePageResponse Confluence.ConfluenceSoapService.storePage(Confluence.storePageRequest request) {
            return base.Channel.storePage(request);
        }
        
        public Confluence.RemotePage storePage(string in0, Confluence.RemotePage in1) {
            Confluence.storePageRequest inValue = new Confluence.storePageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.storePageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).storePage(inValue);
            return retVal.storePageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.updatePageResponse Confluence.ConfluenceSoapService.updatePage(Confluence.updatePageRequest request) {
            return base.Channel.updatePage(request);
        }
        
        public Confluence.RemotePage updatePage(string in0, Confluence.RemotePage in1, Confluence.RemotePageUpdateOptions in2) {
            Confluence.updatePageRequest inValue = new Confluence.updatePageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.updatePageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).updatePage(inValue);
            return retVal.updatePageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.purgeFromTrashResponse Confluence.ConfluenceSoapService.purgeFromTrash(Confluence.purgeFromTrashRequest request) {
            return base.Channel.purgeFromTrash(request);
        }
        
        public bool purgeFromTrash(string in0, string in1, long in2) {
            Confluence.purgeFromTrashRequest inValue = new Confluence.purgeFromTrashRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.purgeFromTrashResponse retVal = ((Confluence.ConfluenceSoapService)(this)).purgeFromTrash(inValue);
            return retVal.purgeFromTrashReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.watchPageResponse Confluence.ConfluenceSoapService.watchPage(Confluence.watchPageRequest request) {
            return base.Channel.watchPage(request);
        }
        
        public bool watchPage(string in0, long in1) {
            Confluence.watchPageRequest inValue = new Confluence.watchPageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.watchPageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).watchPage(inValue);
            return retVal.watchPageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.watchPageForUserResponse Confluence.ConfluenceSoapService.watchPageForUser(Confluence.watchPageForUserRequest request) {
            return base.Channel.watchPageForUser(request);
        }
        
        public bool watchPageForUser(string in0, long in1, string in2) {
            Confluence.watchPageForUserRequest inValue = new Confluence.watchPageForUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.watchPageForUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).watchPageForUser(inValue);
            return retVal.watchPageForUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.watchSpaceResponse Confluence.ConfluenceSoapService.watchSpace(Confluence.watchSpaceRequest request) {
            return base.Channel.watchSpace(request);
        }
        
        public bool watchSpace(string in0, string in1) {
            Confluence.watchSpaceRequest inValue = new Confluence.watchSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.watchSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).watchSpace(inValue);
            return retVal.watchSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getWatchersForPageResponse Confluence.ConfluenceSoapService.getWatchersForPage(Confluence.getWatchersForPageRequest request) {
            return base.Channel.getWatchersForPage(request);
        }
        
        public Confluence.RemoteUser[] getWatchersForPage(string in0, long in1) {
            Confluence.getWatchersForPageRequest inValue = new Confluence.getWatchersForPageRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getWatchersForPageResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getWatchersForPage(inValue);
            return retVal.getWatchersForPageReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.isWatchingSpaceForTypeResponse Confluence.ConfluenceSoapService.isWatchingSpaceForType(Confluence.isWatchingSpaceForTypeRequest request) {
            return base.Channel.isWatchingSpaceForType(request);
        }
        
        public bool isWatchingSpaceForType(string in0, string in1, string in2, string in3) {
            Confluence.isWatchingSpaceForTypeRequest inValue = new Confluence.isWatchingSpaceForTypeRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.isWatchingSpaceForTypeResponse retVal = ((Confluence.ConfluenceSoapService)(this)).isWatchingSpaceForType(inValue);
            return retVal.isWatchingSpaceForTypeReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getWatchersForSpaceResponse Confluence.ConfluenceSoapService.getWatchersForSpace(Confluence.getWatchersForSpaceRequest request) {
            return base.Channel.getWatchersForSpace(request);
        }
        
        public Confluence.RemoteUser[] getWatchersForSpace(string in0, string in1) {
            Confluence.getWatchersForSpaceRequest inValue = new Confluence.getWatchersForSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getWatchersForSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getWatchersForSpace(inValue);
            return retVal.getWatchersForSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpacesInGroupResponse Confluence.ConfluenceSoapService.getSpacesInGroup(Confluence.getSpacesInGroupRequest request) {
            return base.Channel.getSpacesInGroup(request);
        }
        
        public Confluence.RemoteSpaceSummary[] getSpacesInGroup(string in0, string in1) {
            Confluence.getSpacesInGroupRequest inValue = new Confluence.getSpacesInGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getSpacesInGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpacesInGroup(inValue);
            return retVal.getSpacesInGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.storeSpaceResponse Confluence.ConfluenceSoapService.storeSpace(Confluence.storeSpaceRequest request) {
            return base.Channel.storeSpace(request);
        }
        
        public Confluence.RemoteSpace storeSpace(string in0, Confluence.RemoteSpace in1) {
            Confluence.storeSpaceRequest inValue = new Confluence.storeSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.storeSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).storeSpace(inValue);
            return retVal.storeSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addSpaceGroupResponse Confluence.ConfluenceSoapService.addSpaceGroup(Confluence.addSpaceGroupRequest request) {
            return base.Channel.addSpaceGroup(request);
        }
        
        public Confluence.RemoteSpaceGroup addSpaceGroup(string in0, Confluence.RemoteSpaceGroup in1) {
            Confluence.addSpaceGroupRequest inValue = new Confluence.addSpaceGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.addSpaceGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addSpaceGroup(inValue);
            return retVal.addSpaceGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addPersonalSpaceResponse Confluence.ConfluenceSoapService.addPersonalSpace(Confluence.addPersonalSpaceRequest request) {
            return base.Channel.addPersonalSpace(request);
        }
        
        public Confluence.RemoteSpace addPersonalSpace(string in0, Confluence.RemoteSpace in1, string in2) {
            Confluence.addPersonalSpaceRequest inValue = new Confluence.addPersonalSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addPersonalSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addPersonalSpace(inValue);
            return retVal.addPersonalSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getSpaceLevelPermissionsResponse Confluence.ConfluenceSoapService.getSpaceLevelPermissions(Confluence.getSpaceLevelPermissionsRequest request) {
            return base.Channel.getSpaceLevelPermissions(request);
        }
        
        public string[] getSpaceLevelPermissions(string in0) {
            Confluence.getSpaceLevelPermissionsRequest inValue = new Confluence.getSpaceLevelPermissionsRequest();
            inValue.in0 = in0;
            Confluence.getSpaceLevelPermissionsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getSpaceLevelPermissions(inValue);
            return retVal.getSpaceLevelPermissionsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addPermissionToSpaceResponse Confluence.ConfluenceSoapService.addPermissionToSpace(Confluence.addPermissionToSpaceRequest request) {
            return base.Channel.addPermissionToSpace(request);
        }
        
        public bool addPermissionToSpace(string in0, string in1, string in2, string in3) {
            Confluence.addPermissionToSpaceRequest inValue = new Confluence.addPermissionToSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.addPermissionToSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addPermissionToSpace(inValue);
            return retVal.addPermissionToSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addGlobalPermissionsResponse Confluence.ConfluenceSoapService.addGlobalPermissions(Confluence.addGlobalPermissionsRequest request) {
            return base.Channel.addGlobalPermissions(request);
        }
        
        public bool addGlobalPermissions(string in0, string[] in1, string in2) {
            Confluence.addGlobalPermissionsRequest inValue = new Confluence.addGlobalPermissionsRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addGlobalPermissionsResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addGlobalPermissions(inValue);
            return retVal.addGlobalPermissionsReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addGlobalPermissionResponse Confluence.ConfluenceSoapService.addGlobalPermission(Confluence.addGlobalPermissionRequest request) {
            return base.Channel.addGlobalPermission(request);
        }
        
        public bool addGlobalPermission(string in0, string in1, string in2) {
            Confluence.addGlobalPermissionRequest inValue = new Confluence.addGlobalPermissionRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addGlobalPermissionResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addGlobalPermission(inValue);
            return retVal.addGlobalPermissionReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addAnonymousUsePermissionResponse Confluence.ConfluenceSoapService.addAnonymousUsePermission(Confluence.addAnonymousUsePermissionRequest request) {
            return base.Channel.addAnonymousUsePermission(request);
        }
        
        public bool addAnonymousUsePermission(string in0) {
            Confluence.addAnonymousUsePermissionRequest inValue = new Confluence.addAnonymousUsePermissionRequest();
            inValue.in0 = in0;
            Confluence.addAnonymousUsePermissionResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addAnonymousUsePermission(inValue);
            return retVal.addAnonymousUsePermissionReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addAnonymousViewUserProfilePermissionResponse Confluence.ConfluenceSoapService.addAnonymousViewUserProfilePermission(Confluence.addAnonymousViewUserProfilePermissionRequest request) {
            return base.Channel.addAnonymousViewUserProfilePermission(request);
        }
        
        public bool addAnonymousViewUserProfilePermission(string in0) {
            Confluence.addAnonymousViewUserProfilePermissionRequest inValue = new Confluence.addAnonymousViewUserProfilePermissionRequest();
            inValue.in0 = in0;
            Confluence.addAnonymousViewUserProfilePermissionResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addAnonymousViewUserProfilePermission(inValue);
            return retVal.addAnonymousViewUserProfilePermissionReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeAnonymousViewUserProfilePermissionResponse Confluence.ConfluenceSoapService.removeAnonymousViewUserProfilePermission(Confluence.removeAnonymousViewUserProfilePermissionRequest request) {
            return base.Channel.removeAnonymousViewUserProfilePermission(request);
        }
        
        public bool removeAnonymousViewUserProfilePermission(string in0) {
            Confluence.removeAnonymousViewUserProfilePermissionRequest inValue = new Confluence.removeAnonymousViewUserProfilePermissionRequest();
            inValue.in0 = in0;
            Confluence.removeAnonymousViewUserProfilePermissionResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeAnonymousViewUserProfilePermission(inValue);
            return retVal.removeAnonymousViewUserProfilePermissionReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeGlobalPermissionResponse Confluence.ConfluenceSoapService.removeGlobalPermission(Confluence.removeGlobalPermissionRequest request) {
            return base.Channel.removeGlobalPermission(request);
        }
        
        public bool removeGlobalPermission(string in0, string in1, string in2) {
            Confluence.removeGlobalPermissionRequest inValue = new Confluence.removeGlobalPermissionRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeGlobalPermissionResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeGlobalPermission(inValue);
            return retVal.removeGlobalPermissionReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addPermissionsToSpaceResponse Confluence.ConfluenceSoapService.addPermissionsToSpace(Confluence.addPermissionsToSpaceRequest request) {
            return base.Channel.addPermissionsToSpace(request);
        }
        
        public bool addPermissionsToSpace(string in0, string[] in1, string in2, string in3) {
            Confluence.addPermissionsToSpaceRequest inValue = new Confluence.addPermissionsToSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.addPermissionsToSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addPermissionsToSpace(inValue);
            return retVal.addPermissionsToSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removePermissionFromSpaceResponse Confluence.ConfluenceSoapService.removePermissionFromSpace(Confluence.removePermissionFromSpaceRequest request) {
            return base.Channel.removePermissionFromSpace(request);
        }
        
        public bool removePermissionFromSpace(string in0, string in1, string in2, string in3) {
            Confluence.removePermissionFromSpaceRequest inValue = new Confluence.removePermissionFromSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.removePermissionFromSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removePermissionFromSpace(inValue);
            return retVal.removePermissionFromSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.editUserResponse Confluence.ConfluenceSoapService.editUser(Confluence.editUserRequest request) {
            return base.Channel.editUser(request);
        }
        
        public bool editUser(string in0, Confluence.RemoteUser in1) {
            Confluence.editUserRequest inValue = new Confluence.editUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.editUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).editUser(inValue);
            return retVal.editUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.isActiveUserResponse Confluence.ConfluenceSoapService.isActiveUser(Confluence.isActiveUserRequest request) {
            return base.Channel.isActiveUser(request);
        }
        
        public bool isActiveUser(string in0, string in1) {
            Confluence.isActiveUserRequest inValue = new Confluence.isActiveUserRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.isActiveUserResponse retVal = ((Confluence.ConfluenceSoapService)(this)).isActiveUser(inValue);
            return retVal.isActiveUserReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getActiveUsersResponse Confluence.ConfluenceSoapService.getActiveUsers(Confluence.getActiveUsersRequest request) {
            return base.Channel.getActiveUsers(request);
        }
        
        public string[] getActiveUsers(string in0, bool in1) {
            Confluence.getActiveUsersRequest inValue = new Confluence.getActiveUsersRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getActiveUsersResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getActiveUsers(inValue);
            return retVal.getActiveUsersReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.changeMyPasswordResponse Confluence.ConfluenceSoapService.changeMyPassword(Confluence.changeMyPasswordRequest request) {
            return base.Channel.changeMyPassword(request);
        }
        
        public bool changeMyPassword(string in0, string in1, string in2) {
            Confluence.changeMyPasswordRequest inValue = new Confluence.changeMyPasswordRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.changeMyPasswordResponse retVal = ((Confluence.ConfluenceSoapService)(this)).changeMyPassword(inValue);
            return retVal.changeMyPasswordReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.changeUserPasswordResponse Confluence.ConfluenceSoapService.changeUserPassword(Confluence.changeUserPasswordRequest request) {
            return base.Channel.changeUserPassword(request);
        }
        
        public bool changeUserPassword(string in0, string in1, string in2) {
            Confluence.changeUserPasswordRequest inValue = new Confluence.changeUserPasswordRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.changeUserPasswordResponse retVal = ((Confluence.ConfluenceSoapService)(this)).changeUserPassword(inValue);
            return retVal.changeUserPasswordReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.setUserInformationResponse Confluence.ConfluenceSoapService.setUserInformation(Confluence.setUserInformationRequest request) {
            return base.Channel.setUserInformation(request);
        }
        
        public bool setUserInformation(string in0, Confluence.RemoteUserInformation in1) {
            Confluence.setUserInformationRequest inValue = new Confluence.setUserInformationRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.setUserInformationResponse retVal = ((Confluence.ConfluenceSoapService)(this)).setUserInformation(inValue);
            return retVal.setUserInformationReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getUserInformationResponse Confluence.ConfluenceSoapService.getUserInformation(Confluence.getUserInformationRequest request) {
            return base.Channel.getUserInformation(request);
        }
        
        public Confluence.RemoteUserInformation getUserInformation(string in0, string in1) {
            Confluence.getUserInformationRequest inValue = new Confluence.getUserInformationRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getUserInformationResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getUserInformation(inValue);
            return retVal.getUserInformationReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.setUserPreferenceBooleanResponse Confluence.ConfluenceSoapService.setUserPreferenceBoolean(Confluence.setUserPreferenceBooleanRequest request) {
            return base.Channel.setUserPreferenceBoolean(request);
        }
        
        public bool setUserPreferenceBoolean(string in0, string in1, string in2, bool in3) {
            Confluence.setUserPreferenceBooleanRequest inValue = new Confluence.setUserPreferenceBooleanRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.setUserPreferenceBooleanResponse retVal = ((Confluence.ConfluenceSoapService)(this)).setUserPreferenceBoolean(inValue);
            return retVal.setUserPreferenceBooleanReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getUserPreferenceBooleanResponse Confluence.ConfluenceSoapService.getUserPreferenceBoolean(Confluence.getUserPreferenceBooleanRequest request) {
            return base.Channel.getUserPreferenceBoolean(request);
        }
        
        public bool getUserPreferenceBoolean(string in0, string in1, string in2) {
            Confluence.getUserPreferenceBooleanRequest inValue = new Confluence.getUserPreferenceBooleanRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getUserPreferenceBooleanResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getUserPreferenceBoolean(inValue);
            return retVal.getUserPreferenceBooleanReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.setUserPreferenceLongResponse Confluence.ConfluenceSoapService.setUserPreferenceLong(Confluence.setUserPreferenceLongRequest request) {
            return base.Channel.setUserPreferenceLong(request);
        }
        
        public bool setUserPreferenceLong(string in0, string in1, string in2, long in3) {
            Confluence.setUserPreferenceLongRequest inValue = new Confluence.setUserPreferenceLongRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.setUserPreferenceLongResponse retVal = ((Confluence.ConfluenceSoapService)(this)).setUserPreferenceLong(inValue);
            return retVal.setUserPreferenceLongReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getUserPreferenceLongResponse Confluence.ConfluenceSoapService.getUserPreferenceLong(Confluence.getUserPreferenceLongRequest request) {
            return base.Channel.getUserPreferenceLong(request);
        }
        
        public long getUserPreferenceLong(string in0, string in1, string in2) {
            Confluence.getUserPreferenceLongRequest inValue = new Confluence.getUserPreferenceLongRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getUserPreferenceLongResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getUserPreferenceLong(inValue);
            return retVal.getUserPreferenceLongReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.setUserPreferenceStringResponse Confluence.ConfluenceSoapService.setUserPreferenceString(Confluence.setUserPreferenceStringRequest request) {
            return base.Channel.setUserPreferenceString(request);
        }
        
        public bool setUserPreferenceString(string in0, string in1, string in2, string in3) {
            Confluence.setUserPreferenceStringRequest inValue = new Confluence.setUserPreferenceStringRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.setUserPreferenceStringResponse retVal = ((Confluence.ConfluenceSoapService)(this)).setUserPreferenceString(inValue);
            return retVal.setUserPreferenceStringReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getUserPreferenceStringResponse Confluence.ConfluenceSoapService.getUserPreferenceString(Confluence.getUserPreferenceStringRequest request) {
            return base.Channel.getUserPreferenceString(request);
        }
        
        public string getUserPreferenceString(string in0, string in1, string in2) {
            Confluence.getUserPreferenceStringRequest inValue = new Confluence.getUserPreferenceStringRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.getUserPreferenceStringResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getUserPreferenceString(inValue);
            return retVal.getUserPreferenceStringReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.hasGroupResponse Confluence.ConfluenceSoapService.hasGroup(Confluence.hasGroupRequest request) {
            return base.Channel.hasGroup(request);
        }
        
        public bool hasGroup(string in0, string in1) {
            Confluence.hasGroupRequest inValue = new Confluence.hasGroupRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.hasGroupResponse retVal = ((Confluence.ConfluenceSoapService)(this)).hasGroup(inValue);
            return retVal.hasGroupReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addProfilePictureResponse Confluence.ConfluenceSoapService.addProfilePicture(Confluence.addProfilePictureRequest request) {
            return base.Channel.addProfilePicture(request);
        }
        
        public bool addProfilePicture(string in0, string in1, string in2, string in3, byte[] in4) {
            Confluence.addProfilePictureRequest inValue = new Confluence.addProfilePictureRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            inValue.in4 = in4;
            Confluence.addProfilePictureResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addProfilePicture(inValue);
            return retVal.addProfilePictureReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getBlogEntryByDayAndTitleResponse Confluence.ConfluenceSoapService.getBlogEntryByDayAndTitle(Confluence.getBlogEntryByDayAndTitleRequest request) {
            return base.Channel.getBlogEntryByDayAndTitle(request);
        }
        
        public Confluence.RemoteBlogEntry getBlogEntryByDayAndTitle(string in0, string in1, int in2, string in3) {
            Confluence.getBlogEntryByDayAndTitleRequest inValue = new Confluence.getBlogEntryByDayAndTitleRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            Confluence.getBlogEntryByDayAndTitleResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getBlogEntryByDayAndTitle(inValue);
            return retVal.getBlogEntryByDayAndTitleReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getBlogEntryByDateAndTitleResponse Confluence.ConfluenceSoapService.getBlogEntryByDateAndTitle(Confluence.getBlogEntryByDateAndTitleRequest request) {
            return base.Channel.getBlogEntryByDateAndTitle(request);
        }
        
        public Confluence.RemoteBlogEntry getBlogEntryByDateAndTitle(string in0, string in1, int in2, int in3, int in4, string in5) {
            Confluence.getBlogEntryByDateAndTitleRequest inValue = new Confluence.getBlogEntryByDateAndTitleRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            inValue.in3 = in3;
            inValue.in4 = in4;
            inValue.in5 = in5;
            Confluence.getBlogEntryByDateAndTitleResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getBlogEntryByDateAndTitle(inValue);
            return retVal.getBlogEntryByDateAndTitleReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getBlogEntryResponse Confluence.ConfluenceSoapService.getBlogEntry(Confluence.getBlogEntryRequest request) {
            return base.Channel.getBlogEntry(request);
        }
        
        public Confluence.RemoteBlogEntry getBlogEntry(string in0, long in1) {
            Confluence.getBlogEntryRequest inValue = new Confluence.getBlogEntryRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getBlogEntryResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getBlogEntry(inValue);
            return retVal.getBlogEntryReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getBlogEntriesResponse Confluence.ConfluenceSoapService.getBlogEntries(Confluence.getBlogEntriesRequest request) {
            return base.Channel.getBlogEntries(request);
        }
        
        public Confluence.RemoteBlogEntrySummary[] getBlogEntries(string in0, string in1) {
            Confluence.getBlogEntriesRequest inValue = new Confluence.getBlogEntriesRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getBlogEntriesResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getBlogEntries(inValue);
            return retVal.getBlogEntriesReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.storeBlogEntryResponse Confluence.ConfluenceSoapService.storeBlogEntry(Confluence.storeBlogEntryRequest request) {
            return base.Channel.storeBlogEntry(request);
        }
        
        public Confluence.RemoteBlogEntry storeBlogEntry(string in0, Confluence.RemoteBlogEntry in1) {
            Confluence.storeBlogEntryRequest inValue = new Confluence.storeBlogEntryRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.storeBlogEntryResponse retVal = ((Confluence.ConfluenceSoapService)(this)).storeBlogEntry(inValue);
            return retVal.storeBlogEntryReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.exportSiteResponse Confluence.ConfluenceSoapService.exportSite(Confluence.exportSiteRequest request) {
            return base.Channel.exportSite(request);
        }
        
        public string exportSite(string in0, bool in1) {
            Confluence.exportSiteRequest inValue = new Confluence.exportSiteRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.exportSiteResponse retVal = ((Confluence.ConfluenceSoapService)(this)).exportSite(inValue);
            return retVal.exportSiteReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.flushIndexQueueResponse Confluence.ConfluenceSoapService.flushIndexQueue(Confluence.flushIndexQueueRequest request) {
            return base.Channel.flushIndexQueue(request);
        }
        
        public bool flushIndexQueue(string in0) {
            Confluence.flushIndexQueueRequest inValue = new Confluence.flushIndexQueueRequest();
            inValue.in0 = in0;
            Confluence.flushIndexQueueResponse retVal = ((Confluence.ConfluenceSoapService)(this)).flushIndexQueue(inValue);
            return retVal.flushIndexQueueReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.clearIndexQueueResponse Confluence.ConfluenceSoapService.clearIndexQueue(Confluence.clearIndexQueueRequest request) {
            return base.Channel.clearIndexQueue(request);
        }
        
        public bool clearIndexQueue(string in0) {
            Confluence.clearIndexQueueRequest inValue = new Confluence.clearIndexQueueRequest();
            inValue.in0 = in0;
            Confluence.clearIndexQueueResponse retVal = ((Confluence.ConfluenceSoapService)(this)).clearIndexQueue(inValue);
            return retVal.clearIndexQueueReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getClusterNodeStatusesResponse Confluence.ConfluenceSoapService.getClusterNodeStatuses(Confluence.getClusterNodeStatusesRequest request) {
            return base.Channel.getClusterNodeStatuses(request);
        }
        
        public Confluence.RemoteNodeStatus[] getClusterNodeStatuses(string in0) {
            Confluence.getClusterNodeStatusesRequest inValue = new Confluence.getClusterNodeStatusesRequest();
            inValue.in0 = in0;
            Confluence.getClusterNodeStatusesResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getClusterNodeStatuses(inValue);
            return retVal.getClusterNodeStatusesReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.importSpaceResponse Confluence.ConfluenceSoapService.importSpace(Confluence.importSpaceRequest request) {
            return base.Channel.importSpace(request);
        }
        
        public bool importSpace(string in0, byte[] in1) {
            Confluence.importSpaceRequest inValue = new Confluence.importSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.importSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).importSpace(inValue);
            return retVal.importSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.setEnableAnonymousAccessResponse Confluence.ConfluenceSoapService.setEnableAnonymousAccess(Confluence.setEnableAnonymousAccessRequest request) {
            return base.Channel.setEnableAnonymousAccess(request);
        }
        
        public bool setEnableAnonymousAccess(string in0, bool in1) {
            Confluence.setEnableAnonymousAccessRequest inValue = new Confluence.setEnableAnonymousAccessRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.setEnableAnonymousAccessResponse retVal = ((Confluence.ConfluenceSoapService)(this)).setEnableAnonymousAccess(inValue);
            return retVal.setEnableAnonymousAccessReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getLabelsByIdResponse Confluence.ConfluenceSoapService.getLabelsById(Confluence.getLabelsByIdRequest request) {
            return base.Channel.getLabelsById(request);
        }
        
        public Confluence.RemoteLabel[] getLabelsById(string in0, long in1) {
            Confluence.getLabelsByIdRequest inValue = new Confluence.getLabelsByIdRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getLabelsByIdResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getLabelsById(inValue);
            return retVal.getLabelsByIdReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getLabelContentByIdResponse Confluence.ConfluenceSoapService.getLabelContentById(Confluence.getLabelContentByIdRequest request) {
            return base.Channel.getLabelContentById(request);
        }
        
        public Confluence.RemoteSearchResult[] getLabelContentById(string in0, long in1) {
            Confluence.getLabelContentByIdRequest inValue = new Confluence.getLabelContentByIdRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getLabelContentByIdResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getLabelContentById(inValue);
            return retVal.getLabelContentByIdReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getLabelContentByNameResponse Confluence.ConfluenceSoapService.getLabelContentByName(Confluence.getLabelContentByNameRequest request) {
            return base.Channel.getLabelContentByName(request);
        }
        
        public Confluence.RemoteSearchResult[] getLabelContentByName(string in0, string in1) {
            Confluence.getLabelContentByNameRequest inValue = new Confluence.getLabelContentByNameRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getLabelContentByNameResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getLabelContentByName(inValue);
            return retVal.getLabelContentByNameReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.getLabelContentByObjectResponse Confluence.ConfluenceSoapService.getLabelContentByObject(Confluence.getLabelContentByObjectRequest request) {
            return base.Channel.getLabelContentByObject(request);
        }
        
        public Confluence.RemoteSearchResult[] getLabelContentByObject(string in0, Confluence.RemoteLabel in1) {
            Confluence.getLabelContentByObjectRequest inValue = new Confluence.getLabelContentByObjectRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.getLabelContentByObjectResponse retVal = ((Confluence.ConfluenceSoapService)(this)).getLabelContentByObject(inValue);
            return retVal.getLabelContentByObjectReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addLabelByNameResponse Confluence.ConfluenceSoapService.addLabelByName(Confluence.addLabelByNameRequest request) {
            return base.Channel.addLabelByName(request);
        }
        
        public bool addLabelByName(string in0, string in1, long in2) {
            Confluence.addLabelByNameRequest inValue = new Confluence.addLabelByNameRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addLabelByNameResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addLabelByName(inValue);
            return retVal.addLabelByNameReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addLabelByIdResponse Confluence.ConfluenceSoapService.addLabelById(Confluence.addLabelByIdRequest request) {
            return base.Channel.addLabelById(request);
        }
        
        public bool addLabelById(string in0, long in1, long in2) {
            Confluence.addLabelByIdRequest inValue = new Confluence.addLabelByIdRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addLabelByIdResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addLabelById(inValue);
            return retVal.addLabelByIdReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addLabelByObjectResponse Confluence.ConfluenceSoapService.addLabelByObject(Confluence.addLabelByObjectRequest request) {
            return base.Channel.addLabelByObject(request);
        }
        
        public bool addLabelByObject(string in0, Confluence.RemoteLabel in1, long in2) {
            Confluence.addLabelByObjectRequest inValue = new Confluence.addLabelByObjectRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addLabelByObjectResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addLabelByObject(inValue);
            return retVal.addLabelByObjectReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addLabelByNameToSpaceResponse Confluence.ConfluenceSoapService.addLabelByNameToSpace(Confluence.addLabelByNameToSpaceRequest request) {
            return base.Channel.addLabelByNameToSpace(request);
        }
        
        public bool addLabelByNameToSpace(string in0, string in1, string in2) {
            Confluence.addLabelByNameToSpaceRequest inValue = new Confluence.addLabelByNameToSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addLabelByNameToSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addLabelByNameToSpace(inValue);
            return retVal.addLabelByNameToSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeLabelByNameResponse Confluence.ConfluenceSoapService.removeLabelByName(Confluence.removeLabelByNameRequest request) {
            return base.Channel.removeLabelByName(request);
        }
        
        public bool removeLabelByName(string in0, string in1, long in2) {
            Confluence.removeLabelByNameRequest inValue = new Confluence.removeLabelByNameRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeLabelByNameResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeLabelByName(inValue);
            return retVal.removeLabelByNameReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeLabelByIdResponse Confluence.ConfluenceSoapService.removeLabelById(Confluence.removeLabelByIdRequest request) {
            return base.Channel.removeLabelById(request);
        }
        
        public bool removeLabelById(string in0, long in1, long in2) {
            Confluence.removeLabelByIdRequest inValue = new Confluence.removeLabelByIdRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeLabelByIdResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeLabelById(inValue);
            return retVal.removeLabelByIdReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeLabelByObjectResponse Confluence.ConfluenceSoapService.removeLabelByObject(Confluence.removeLabelByObjectRequest request) {
            return base.Channel.removeLabelByObject(request);
        }
        
        public bool removeLabelByObject(string in0, Confluence.RemoteLabel in1, long in2) {
            Confluence.removeLabelByObjectRequest inValue = new Confluence.removeLabelByObjectRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeLabelByObjectResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeLabelByObject(inValue);
            return retVal.removeLabelByObjectReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeLabelByNameFromSpaceResponse Confluence.ConfluenceSoapService.removeLabelByNameFromSpace(Confluence.removeLabelByNameFromSpaceRequest request) {
            return base.Channel.removeLabelByNameFromSpace(request);
        }
        
        public bool removeLabelByNameFromSpace(string in0, string in1, string in2) {
            Confluence.removeLabelByNameFromSpaceRequest inValue = new Confluence.removeLabelByNameFromSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeLabelByNameFromSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeLabelByNameFromSpace(inValue);
            return retVal.removeLabelByNameFromSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeAnonymousUsePermissionResponse Confluence.ConfluenceSoapService.removeAnonymousUsePermission(Confluence.removeAnonymousUsePermissionRequest request) {
            return base.Channel.removeAnonymousUsePermission(request);
        }
        
        public bool removeAnonymousUsePermission(string in0) {
            Confluence.removeAnonymousUsePermissionRequest inValue = new Confluence.removeAnonymousUsePermissionRequest();
            inValue.in0 = in0;
            Confluence.removeAnonymousUsePermissionResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeAnonymousUsePermission(inValue);
            return retVal.removeAnonymousUsePermissionReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addAnonymousPermissionToSpaceResponse Confluence.ConfluenceSoapService.addAnonymousPermissionToSpace(Confluence.addAnonymousPermissionToSpaceRequest request) {
            return base.Channel.addAnonymousPermissionToSpace(request);
        }
        
        public bool addAnonymousPermissionToSpace(string in0, string in1, string in2) {
            Confluence.addAnonymousPermissionToSpaceRequest inValue = new Confluence.addAnonymousPermissionToSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addAnonymousPermissionToSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addAnonymousPermissionToSpace(inValue);
            return retVal.addAnonymousPermissionToSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.addAnonymousPermissionsToSpaceResponse Confluence.ConfluenceSoapService.addAnonymousPermissionsToSpace(Confluence.addAnonymousPermissionsToSpaceRequest request) {
            return base.Channel.addAnonymousPermissionsToSpace(request);
        }
        
        public bool addAnonymousPermissionsToSpace(string in0, string[] in1, string in2) {
            Confluence.addAnonymousPermissionsToSpaceRequest inValue = new Confluence.addAnonymousPermissionsToSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.addAnonymousPermissionsToSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).addAnonymousPermissionsToSpace(inValue);
            return retVal.addAnonymousPermissionsToSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.removeAnonymousPermissionFromSpaceResponse Confluence.ConfluenceSoapService.removeAnonymousPermissionFromSpace(Confluence.removeAnonymousPermissionFromSpaceRequest request) {
            return base.Channel.removeAnonymousPermissionFromSpace(request);
        }
        
        public bool removeAnonymousPermissionFromSpace(string in0, string in1, string in2) {
            Confluence.removeAnonymousPermissionFromSpaceRequest inValue = new Confluence.removeAnonymousPermissionFromSpaceRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            inValue.in2 = in2;
            Confluence.removeAnonymousPermissionFromSpaceResponse retVal = ((Confluence.ConfluenceSoapService)(this)).removeAnonymousPermissionFromSpace(inValue);
            return retVal.removeAnonymousPermissionFromSpaceReturn;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        Confluence.convertWikiToStorageFormatResponse Confluence.ConfluenceSoapService.convertWikiToStorageFormat(Confluence.convertWikiToStorageFormatRequest request) {
            return base.Channel.convertWikiToStorageFormat(request);
        }
        
        public string convertWikiToStorageFormat(string in0, string in1) {
            Confluence.convertWikiToStorageFormatRequest inValue = new Confluence.convertWikiToStorageFormatRequest();
            inValue.in0 = in0;
            inValue.in1 = in1;
            Confluence.convertWikiToStorageFormatResponse retVal = ((Confluence.ConfluenceSoapService)(this)).convertWikiToStorageFormat(inValue);
            return retVal.convertWikiToStorageFormatReturn;
        }
    }
}
