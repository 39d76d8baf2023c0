namespace Confluence {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getWatchersForPageResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getWatchersForPageResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public RemoteUser[] getWatchersForPageReturn;
        
        public getWatchersForPageResponse() {
        }
        
        public getWatchersForPageResponse(RemoteUser[] getWatchersForPageReturn) {
            this.getWatchersForPageReturn = getWatchersForPageReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="isWatchingSpaceForTypeResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class isWatchingSpaceForTypeResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool isWatchingSpaceForTypeReturn;
        
        public isWatchingSpaceForTypeResponse() {
        }
        
        public isWatchingSpaceForTypeResponse(bool isWatchingSpaceForTypeReturn) {
            this.isWatchingSpaceForTypeReturn = isWatchingSpaceForTypeReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getWatchersForSpace", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getWatchersForSpaceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string in1;
        
        public getWatchersForSpaceRequest() {
        }
        
        public getWatchersForSpaceRequest(string in0, string in1) {
            this.in0 = in0;
            this.in1 = in1;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getWatchersForSpaceResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getWatchersForSpaceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public RemoteUser[] getWatchersForSpaceReturn;
        
        public getWatchersForSpaceResponse() {
        }
        
        public getWatchersForSpaceResponse(RemoteUser[] getWatchersForSpaceReturn) {
            this.getWatchersForSpaceReturn = getWatchersForSpaceReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getSpacesInGroup", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getSpacesInGroupRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string in1;
        
        public getSpacesInGroupRequest() {
        }
        
        public getSpacesInGroupRequest(string in0, string in1) {
            this.in0 = in0;
            this.in1 = in1;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getSpacesInGroupResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getSpacesInGroupResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public RemoteSpaceSummary[] getSpacesInGroupReturn;
        
        public getSpacesInGroupResponse() {
        }
        
        public getSpacesInGroupResponse(RemoteSpaceSummary[] getSpacesInGroupReturn) {
            this.getSpacesInGroupReturn = getSpacesInGroupReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="storeSpace", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class storeSpaceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public RemoteSpace in1;
        
        public storeSpaceRequest() {
        }
        
        public storeSpaceRequest(string in0, RemoteSpace in1) {
            this.in0 = in0;
            this.in1 = in1;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="storeSpaceResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class storeSpaceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public RemoteSpace storeSpaceReturn;
        
        public storeSpaceResponse() {
        }
        
        public storeSpaceResponse(RemoteSpace storeSpaceReturn) {
            this.storeSpaceReturn = storeSpaceReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addSpaceGroup", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addSpaceGroupRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public RemoteSpaceGroup in1;
        
        public addSpaceGroupRequest() {
        }
        
        public addSpaceGroupRequest(string in0, RemoteSpaceGroup in1) {
            this.in0 = in0;
            this.in1 = in1;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addSpaceGroupResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addSpaceGroupResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public RemoteSpaceGroup addSpaceGroupReturn;
        
        public addSpaceGroupResponse() {
        }
        
        public addSpaceGroupResponse(RemoteSpaceGroup addSpaceGroupReturn) {
            this.addSpaceGroupReturn = addSpaceGroupReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addPersonalSpace", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addPersonalSpaceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public RemoteSpace in1;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string in2;
        
        public addPersonalSpaceRequest() {
        }
        
        public addPersonalSpaceRequest(string in0, RemoteSpace in1, string in2) {
            this.in0 = in0;
            this.in1 = in1;
            this.in2 = in2;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addPersonalSpaceResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addPersonalSpaceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public RemoteSpace addPersonalSpaceReturn;
        
        public addPersonalSpaceResponse() {
        }
        
        public addPersonalSpaceResponse(RemoteSpace addPersonalSpaceReturn) {
            this.addPersonalSpaceReturn = addPersonalSpaceReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getSpaceLevelPermissions", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getSpaceLevelPermissionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        public getSpaceLevelPermissionsRequest() {
        }
        
        public getSpaceLevelPermissionsRequest(string in0) {
            this.in0 = in0;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getSpaceLevelPermissionsResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getSpaceLevelPermissionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string[] getSpaceLevelPermissionsReturn;
        
        public getSpaceLevelPermissionsResponse() {
        }
        
        public getSpaceLevelPermissionsResponse(string[] getSpaceLevelPermissionsReturn) {
            this.getSpaceLevelPermissionsReturn = getSpaceLevelPermissionsReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addPermissionToSpaceResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addPermissionToSpaceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool addPermissionToSpaceReturn;
        
        public addPermissionToSpaceResponse() {
        }
        
        public addPermissionToSpaceResponse(bool addPermissionToSpaceReturn) {
            this.addPermissionToSpaceReturn = addPermissionToSpaceReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addGlobalPermissions", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addGlobalPermissionsRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string[] in1;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string in2;
        
        public addGlobalPermissionsRequest() {
        }
        
        public addGlobalPermissionsRequest(string in0, string[] in1, string in2) {
            this.in0 = in0;
            this.in1 = in1;
            this.in2 = in2;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addGlobalPermissionsResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addGlobalPermissionsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool addGlobalPermissionsReturn;
        
        public addGlobalPermissionsResponse() {
        }
        
        public addGlobalPermissionsResponse(bool addGlobalPermissionsReturn) {
            this.addGlobalPermissionsReturn = addGlobalPermissionsReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addGlobalPermissionResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addGlobalPermissionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool addGlobalPermissionReturn;
        
        public addGlobalPermissionResponse() {
        }
        
        public addGlobalPermissionResponse(bool addGlobalPermissionReturn) {
            this.addGlobalPermissionReturn = addGlobalPermissionReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addAnonymousUsePermission", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addAnonymousUsePermissionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        public addAnonymousUsePermissionRequest() {
        }
        
        public addAnonymousUsePermissionRequest(string in0) {
            this.in0 = in0;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addAnonymousUsePermissionResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addAnonymousUsePermissionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool addAnonymousUsePermissionReturn;
        
        public addAnonymousUsePermissionResponse() {
        }
        
        public addAnonymousUsePermissionResponse(bool addAnonymousUsePermissionReturn) {
            this.addAnonymousUsePermissionReturn = addAnonymousUsePermissionReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addAnonymousViewUserProfilePermission", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addAnonymousViewUserProfilePermissionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        public addAnonymousViewUserProfilePermissionRequest() {
        }
        
        public addAnonymousViewUserProfilePermissionRequest(string in0) {
            this.in0 = in0;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addAnonymousViewUserProfilePermissionResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addAnonymousViewUserProfilePermissionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool addAnonymousViewUserProfilePermissionReturn;
        
        public addAnonymousViewUserProfilePermissionResponse() {
        }
        
        public addAnonymousViewUserProfilePermissionResponse(bool addAnonymousViewUserProfilePermissionReturn) {
            this.addAnonymousViewUserProfilePermissionReturn = addAnonymousViewUserProfilePermissionReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="removeAnonymousViewUserProfilePermission", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class removeAnonymousViewUserProfilePermissionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        public removeAnonymousViewUserProfilePermissionRequest() {
        }
        
        public removeAnonymousViewUserProfilePermissionRequest(string in0) {
            this.in0 = in0;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="removeAnonymousViewUserProfilePermissionResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class removeAnonymousViewUserProfilePermissionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool removeAnonymousViewUserProfilePermissionReturn;
        
        public removeAnonymousViewUserProfilePermissionResponse() {
        }
        
        public removeAnonymousViewUserProfilePermissionResponse(bool removeAnonymousViewUserProfilePermissionReturn) {
            this.removeAnonymousViewUserProfilePermissionReturn = removeAnonymousViewUserProfilePermissionReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="removeGlobalPermissionResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class removeGlobalPermissionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool removeGlobalPermissionReturn;
        
        public removeGlobalPermissionResponse() {
        }
        
        public removeGlobalPermissionResponse(bool removeGlobalPermissionReturn) {
            this.removeGlobalPermissionReturn = removeGlobalPermissionReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addPermissionsToSpace", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addPermissionsToSpaceRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string[] in1;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=2)]
        public string in2;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=3)]
        public string in3;
        
        public addPermissionsToSpaceRequest() {
        }
        
        public addPermissionsToSpaceRequest(string in0, string[] in1, string in2, string in3) {
            this.in0 = in0;
            this.in1 = in1;
            this.in2 = in2;
            this.in3 = in3;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="addPermissionsToSpaceResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class addPermissionsToSpaceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool addPermissionsToSpaceReturn;
        
        public addPermissionsToSpaceResponse() {
        }
        
        public addPermissionsToSpaceResponse(bool addPermissionsToSpaceReturn) {
            this.addPermissionsToSpaceReturn = addPermissionsToSpaceReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="removePermissionFromSpaceResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class removePermissionFromSpaceResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool removePermissionFromSpaceReturn;
        
        public removePermissionFromSpaceResponse() {
        }
        
        public removePermissionFromSpaceResponse(bool removePermissionFromSpaceReturn) {
            this.removePermissionFromSpaceReturn = removePermissionFromSpaceReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="editUser", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class editUserRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public RemoteUser in1;
        
        public editUserRequest() {
        }
        
        public editUserRequest(string in0, RemoteUser in1) {
            this.in0 = in0;
            this.in1 = in1;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="editUserResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class editUserResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool editUserReturn;
        
        public editUserResponse() {
        }
        
        public editUserResponse(bool editUserReturn) {
            this.editUserReturn = editUserReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="isActiveUser", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class isActiveUserRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public string in1;
        
        public isActiveUserRequest() {
        }
        
        public isActiveUserRequest(string in0, string in1) {
            this.in0 = in0;
            this.in1 = in1;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="isActiveUserResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class isActiveUserResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public bool isActiveUserReturn;
        
        public isActiveUserResponse() {
        }
        
        public isActiveUserResponse(bool isActiveUserReturn) {
            this.isActiveUserReturn = isActiveUserReturn;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getActiveUsers", WrapperNamespace="http://soap.rpc.confluence.atlassian.com", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getActiveUsersRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string in0;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=1)]
        public bool in1;
        
        public getActiveUsersRequest() {
        }
        
        public getActiveUsersRequest(string in0, bool in1) {
            this.in0 = in0;
            this.in1 = in1;
        }
    }
}


namespace Confluence {
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="getActiveUsersResponse", WrapperNamespace="http://localhost:8090/rpc/soap-axis/confluenceservice-v2", IsWrapped=true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class getActiveUsersResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="", Order=0)]
        public string[] getActiveUsersReturn;
        
        public getActiveUsersResponse() {
        }
        
        public getActiveUsersResponse(string[] getActiveUsersReturn) {
            this.getActiveUsersReturn = getActiveUsersReturn;
        }
    }
}
