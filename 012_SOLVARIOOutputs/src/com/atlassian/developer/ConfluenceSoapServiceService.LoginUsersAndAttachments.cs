/*
 * Exposes remote operations as SOAP RPC calls over HTTP, each in a blocking form and an
 * event-based asynchronous form. A blocking method packs its arguments into an object array in
 * parameter order, hands it to the base class Invoke under the operation's message name, and casts
 * element zero of the reply to its return type. An asynchronous method lazily builds one cached
 * SendOrPostCallback per operation and starts InvokeAsync with it. That callback later wraps the
 * base class's InvokeCompletedEventArgs in operation-specific event args and raises the matching
 * Completed event if anyone subscribed.
 */
namespace SOLVARIO.Outputs.com.atlassian.developer {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Starts search1 without blocking. The four arguments go in the same positional order the
        /// synchronous form uses. userState comes back unchanged in the completion event args, so a
        /// caller can match replies to requests, and the same value can be passed to the base class
        /// CancelAsync to cancel this one pending call.
        /// </summary>
        public void search1Async(string in0, string in1, Map in2, int in3, object userState) {
            // The callback delegate is built on first use and kept in a field, so later search1
            // calls reuse it rather than allocating a new delegate per request.
            if ((this.search1OperationCompleted == null)) {
                this.search1OperationCompleted = new System.Threading.SendOrPostCallback(this.Onsearch1OperationCompleted);
            }
            // InvokeAsync returns at once. The base class later posts the cached callback through
            // the synchronization context captured at this call, so a call started on a UI thread
            // completes back on that thread.
            this.InvokeAsync("search1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.search1OperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished search1 request, whether it succeeded, failed or was cancelled;
        /// arg is the base class's InvokeCompletedEventArgs carrying whichever outcome occurred.
        /// </summary>
        private void Onsearch1OperationCompleted(object arg) {
            // With no subscriber the outcome is dropped, so a caller that starts search1Async
            // without handling search1Completed sees neither the result nor any error.
            if ((this.search1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error, Cancelled and UserState are passed through as received; Results is the
                // raw object array from the reply, handed to search1CompletedEventArgs to unpack.
                this.search1Completed(this, new search1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches a RemoteSpace in one blocking round trip. Request elements are written under the
        /// request namespace and reply elements are read under a different response namespace, so
        /// both attribute values must match the server's service description or the reply will not
        /// deserialize. The return attribute names getSpaceReturn as the reply element that carries
        /// the value.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceReturn")]
        public RemoteSpace getSpace(string in0, string in1) {
            // Invoke blocks until the reply arrives. A SOAP fault from the server surfaces here as
            // a SoapException and a transport failure as a WebException, so the cast below runs
            // only on a successful reply.
            object[] results = this.Invoke("getSpace", new object[] {
                        in0,
                        in1});
            // Element zero of the result array holds the return value; with no out or ref
            // parameters there is nothing after it. If the reply value is null, the reference cast
            // returns null rather than throwing.
            return ((RemoteSpace)(results[0]));
        }
        
        /// <summary>
        /// Passes a null userState, so calls started through this overload cannot be singled out
        /// later by CancelAsync.
        /// </summary>
        public void getSpaceAsync(string in0, string in1) {
            this.getSpaceAsync(in0, in1, null);
        }
        
        public void getSpaceAsync(string in0, string in1, object userState) {
            if ((this.getSpaceOperationCompleted == null)) {
                this.getSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceOperationCompleted);
            }
            // Arguments are positional: both parameters are strings, so swapping in0 and in1 here
            // would compile and silently send each value in the other's element.
            this.InvokeAsync("getSpace", new object[] {
                        in0,
                        in1}, this.getSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Turns the generic completion into getSpaceCompletedEventArgs so subscribers get a typed
        /// event args object instead of a bare object array.
        /// </summary>
        private void OngetSpaceOperationCompleted(object arg) {
            if ((this.getSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The sender is this proxy instance, so one handler attached to several proxies
                // can tell which one finished.
                this.getSpaceCompleted(this, new getSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Reads one RemoteComment given a string and a long. Because in1 is a long, values above
        /// 2,147,483,647, which would overflow an int, still pass through unchanged.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCommentReturn")]
        public RemoteComment getComment(string in0, long in1) {
            // The argument array needs exactly one entry per declared parameter, in declaration
            // order; Invoke serializes them by position.
            object[] results = this.Invoke("getComment", new object[] {
                        in0,
                        in1});
            // A null reply value becomes a null RemoteComment through this cast, so callers must
            // check before reading its members.
            return ((RemoteComment)(results[0]));
        }
        
        /// <summary>
        /// Forwards with a null userState to the three-argument overload below.
        /// </summary>
        public void getCommentAsync(string in0, long in1) {
            this.getCommentAsync(in0, in1, null);
        }
        
        public void getCommentAsync(string in0, long in1, object userState) {
            // The null test relies on the field staying set once assigned; nothing here ever
            // clears it.
            if ((this.getCommentOperationCompleted == null)) {
                this.getCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCommentOperationCompleted);
            }
            // The long in1 is boxed into the array and serialized with the type declared on
            // getComment, the same as the blocking call.
            this.InvokeAsync("getComment", new object[] {
                        in0,
                        in1}, this.getCommentOperationCompleted, userState);
        }
        
        private void OngetCommentOperationCompleted(object arg) {
            // Checked on each completion, so a handler attached after the call started but before
            // it finished is still called.
            if ((this.getCommentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // getCommentCompleted is raised on the context captured when getCommentAsync was
                // called, not on the thread that received the HTTP reply.
                this.getCommentCompleted(this, new getCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes one string argument and returns a RemoteServerInfo read from the
        /// getServerInfoReturn reply element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getServerInfoReturn")]
        public RemoteServerInfo getServerInfo(string in0) {
            // A single-entry argument array, since this operation has only in0.
            object[] results = this.Invoke("getServerInfo", new object[] {
                        in0});
            // If the reply element deserialized to some other type, this cast would throw
            // InvalidCastException instead of returning null.
            return ((RemoteServerInfo)(results[0]));
        }
        
        /// <summary>
        /// Null userState overload; several such calls can be outstanding at once, but their
        /// completions carry no state to tell them apart.
        /// </summary>
        public void getServerInfoAsync(string in0) {
            this.getServerInfoAsync(in0, null);
        }
        
        public void getServerInfoAsync(string in0, object userState) {
            if ((this.getServerInfoOperationCompleted == null)) {
                this.getServerInfoOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetServerInfoOperationCompleted);
            }
            // Only in0 is sent, so the array built here has one entry, matching the blocking
            // getServerInfo.
            this.InvokeAsync("getServerInfo", new object[] {
                        in0}, this.getServerInfoOperationCompleted, userState);
        }
        
        private void OngetServerInfoOperationCompleted(object arg) {
            if ((this.getServerInfoCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState keep their order when building
                // getServerInfoCompletedEventArgs.
                this.getServerInfoCompleted(this, new getServerInfoCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns the reply as a string array read from the getGroupsReturn element, given a
        /// single string argument.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getGroupsReturn")]
        public string[] getGroups(string in0) {
            object[] results = this.Invoke("getGroups", new object[] {
                        in0});
            // The array cast accepts any length, including zero; a null reply stays null, so
            // callers see an empty array and a missing one as different results.
            return ((string[])(results[0]));
        }
        
        public void getGroupsAsync(string in0) {
            this.getGroupsAsync(in0, null);
        }
        
        /// <summary>
        /// Same one-argument shape as getServerInfoAsync, with its own cached callback and
        /// completion event.
        /// </summary>
        public void getGroupsAsync(string in0, object userState) {
            if ((this.getGroupsOperationCompleted == null)) {
                this.getGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetGroupsOperationCompleted);
            }
            this.InvokeAsync("getGroups", new object[] {
                        in0}, this.getGroupsOperationCompleted, userState);
        }
        
        private void OngetGroupsOperationCompleted(object arg) {
            if ((this.getGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // getGroupsCompletedEventArgs receives the raw Results array; the string array
                // sits at index zero of it.
                this.getGroupsCompleted(this, new getGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Given a string and a long, returns an array of RemotePageSummary from the
        /// getChildrenReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getChildrenReturn")]
        public RemotePageSummary[] getChildren(string in0, long in1) {
            object[] results = this.Invoke("getChildren", new object[] {
                        in0,
                        in1});
            // Casts the whole reply to RemotePageSummary[]; an element of any other array type
            // would make this cast throw.
            return ((RemotePageSummary[])(results[0]));
        }
        
        public void getChildrenAsync(string in0, long in1) {
            this.getChildrenAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Each async operation keeps its own callback field, so getChildren completions never
        /// reach getPage or getComments handlers.
        /// </summary>
        public void getChildrenAsync(string in0, long in1, object userState) {
            if ((this.getChildrenOperationCompleted == null)) {
                this.getChildrenOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetChildrenOperationCompleted);
            }
            this.InvokeAsync("getChildren", new object[] {
                        in0,
                        in1}, this.getChildrenOperationCompleted, userState);
        }
        
        private void OngetChildrenOperationCompleted(object arg) {
            if ((this.getChildrenCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised only when getChildrenCompleted has a subscriber; otherwise the finished
                // call leaves no trace.
                this.getChildrenCompleted(this, new getChildrenCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The three-string getPage goes out under the message name getPage, while the overload
        /// taking a long below uses getPage1; both read their value from the getPageReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageReturn")]
        public RemotePage getPage(string in0, string in1, string in2) {
            // The name getPage here selects this overload's metadata in the base class and must
            // stay distinct from getPage1.
            object[] results = this.Invoke("getPage", new object[] {
                        in0,
                        in1,
                        in2});
            // Returns whatever RemotePage the reply holds, or null if the reply value is null.
            return ((RemotePage)(results[0]));
        }
        
        public void getPageAsync(string in0, string in1, string in2) {
            // Forwards with a null userState; the three strings keep their order.
            this.getPageAsync(in0, in1, in2, null);
        }
        
        public void getPageAsync(string in0, string in1, string in2, object userState) {
            if ((this.getPageOperationCompleted == null)) {
                this.getPageOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageOperationCompleted);
            }
            // Three positional string arguments, so the compiler catches no reordering here.
            this.InvokeAsync("getPage", new object[] {
                        in0,
                        in1,
                        in2}, this.getPageOperationCompleted, userState);
        }
        
        private void OngetPageOperationCompleted(object arg) {
            if ((this.getPageCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Only the three-string getPage reports through getPageCompleted; the long
                // overload has its own event.
                this.getPageCompleted(this, new getPageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// MessageName getPage1 gives this overload a unique name so the base class keeps separate
        /// metadata for both getPage methods. The string passed to Invoke and InvokeAsync must
        /// equal it, or the base class cannot find this overload's metadata.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="getPage1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageReturn")]
        public RemotePage getPage(string in0, long in1) {
            // Invoked as getPage1, not getPage, so the long argument is sent with this overload's
            // parameter list.
            object[] results = this.Invoke("getPage1", new object[] {
                        in0,
                        in1});
            // Shares the getPageReturn reply element with the other overload; only the request
            // shape differs.
            return ((RemotePage)(results[0]));
        }
        
        /// <summary>
        /// The async methods take the getPage1 name because the completion event needs a distinct
        /// name, getPage1Completed, and C# events cannot be overloaded.
        /// </summary>
        public void getPage1Async(string in0, long in1) {
            this.getPage1Async(in0, in1, null);
        }
        
        public void getPage1Async(string in0, long in1, object userState) {
            if ((this.getPage1OperationCompleted == null)) {
                this.getPage1OperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPage1OperationCompleted);
            }
            // Keeps the getPage1 message name on the asynchronous path too, matching the blocking
            // call above.
            this.InvokeAsync("getPage1", new object[] {
                        in0,
                        in1}, this.getPage1OperationCompleted, userState);
        }
        
        private void OngetPage1OperationCompleted(object arg) {
            if ((this.getPage1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // getPage1CompletedEventArgs wraps the reply of the long overload only.
                this.getPage1Completed(this, new getPage1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends two strings and returns the single string read from the loginReturn reply element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("loginReturn")]
        public string login(string in0, string in1) {
            // Both parameters are strings, so the order in this array alone decides which element
            // each value fills.
            object[] results = this.Invoke("login", new object[] {
                        in0,
                        in1});
            // The reply string is returned as received; a null reply value yields null.
            return ((string)(results[0]));
        }
        
        public void loginAsync(string in0, string in1) {
            this.loginAsync(in0, in1, null);
        }
        
        public void loginAsync(string in0, string in1, object userState) {
            // Created on the first loginAsync call only; the synchronous login never touches this
            // field.
            if ((this.loginOperationCompleted == null)) {
                this.loginOperationCompleted = new System.Threading.SendOrPostCallback(this.OnloginOperationCompleted);
            }
            // userState travels only inside the client and is never sent to the server; it exists
            // to label this call's completion.
            this.InvokeAsync("login", new object[] {
                        in0,
                        in1}, this.loginOperationCompleted, userState);
        }
        
        private void OnloginOperationCompleted(object arg) {
            if ((this.loginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // loginCompletedEventArgs gets the reply array, any Error and the Cancelled flag
                // together, so handlers should check Error and Cancelled before reading the
                // result.
                this.loginCompleted(this, new loginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes three strings and returns a bool read from the removeGroupReturn reply element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeGroupReturn")]
        public bool removeGroup(string in0, string in1, string in2) {
            object[] results = this.Invoke("removeGroup", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxing to bool needs element zero to be a boxed bool; a null there would throw
            // NullReferenceException rather than yield false.
            return ((bool)(results[0]));
        }
        
        public void removeGroupAsync(string in0, string in1, string in2) {
            // Null userState overload of removeGroupAsync.
            this.removeGroupAsync(in0, in1, in2, null);
        }
        
        public void removeGroupAsync(string in0, string in1, string in2, object userState) {
            if ((this.removeGroupOperationCompleted == null)) {
                this.removeGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveGroupOperationCompleted);
            }
            // Three strings in the same order as the blocking removeGroup.
            this.InvokeAsync("removeGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.removeGroupOperationCompleted, userState);
        }
        
        private void OnremoveGroupOperationCompleted(object arg) {
            if ((this.removeGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeGroupCompleted(this, new removeGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes two strings and returns a bool from removeUserReturn; it shares its argument shape
        /// with getUser and getUserByName but not its return type.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeUserReturn")]
        public bool removeUser(string in0, string in1) {
            object[] results = this.Invoke("removeUser", new object[] {
                        in0,
                        in1});
            // Same unboxing rule as removeGroup: the value must arrive as a boxed bool.
            return ((bool)(results[0]));
        }
        
        public void removeUserAsync(string in0, string in1) {
            this.removeUserAsync(in0, in1, null);
        }
        
        public void removeUserAsync(string in0, string in1, object userState) {
            if ((this.removeUserOperationCompleted == null)) {
                this.removeUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveUserOperationCompleted);
            }
            // Two string arguments in declaration order.
            this.InvokeAsync("removeUser", new object[] {
                        in0,
                        in1}, this.removeUserOperationCompleted, userState);
        }
        
        private void OnremoveUserOperationCompleted(object arg) {
            if ((this.removeUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeUserCompleted(this, new removeUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes two strings and returns a bool from the addGroupReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addGroupReturn")]
        public bool addGroup(string in0, string in1) {
            object[] results = this.Invoke("addGroup", new object[] {
                        in0,
                        in1});
            // A false result comes back as an ordinary value, not as an exception; only faults and
            // transport errors throw from Invoke.
            return ((bool)(results[0]));
        }
        
        public void addGroupAsync(string in0, string in1) {
            this.addGroupAsync(in0, in1, null);
        }
        
        public void addGroupAsync(string in0, string in1, object userState) {
            if ((this.addGroupOperationCompleted == null)) {
                this.addGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddGroupOperationCompleted);
            }
            this.InvokeAsync("addGroup", new object[] {
                        in0,
                        in1}, this.addGroupOperationCompleted, userState);
        }
        
        private void OnaddGroupOperationCompleted(object arg) {
            if ((this.addGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // addGroupCompleted receives the same bool result inside
                // addGroupCompletedEventArgs.
                this.addGroupCompleted(this, new addGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes two strings and returns a RemoteConfluenceUser; getUser below takes the same
        /// arguments but returns a RemoteUser, so the two calls are not interchangeable.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserByNameReturn")]
        public RemoteConfluenceUser getUserByName(string in0, string in1) {
            object[] results = this.Invoke("getUserByName", new object[] {
                        in0,
                        in1});
            // Cast to RemoteConfluenceUser; a reply carrying only a RemoteUser would fail this
            // cast unless that type derives from it.
            return ((RemoteConfluenceUser)(results[0]));
        }
        
        public void getUserByNameAsync(string in0, string in1) {
            this.getUserByNameAsync(in0, in1, null);
        }
        
        public void getUserByNameAsync(string in0, string in1, object userState) {
            if ((this.getUserByNameOperationCompleted == null)) {
                this.getUserByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserByNameOperationCompleted);
            }
            this.InvokeAsync("getUserByName", new object[] {
                        in0,
                        in1}, this.getUserByNameOperationCompleted, userState);
        }
        
        private void OngetUserByNameOperationCompleted(object arg) {
            if ((this.getUserByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Typed as getUserByNameCompletedEventArgs, separate from the getUser event args.
                this.getUserByNameCompleted(this, new getUserByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes two strings and returns a RemoteUser from the getUserReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserReturn")]
        public RemoteUser getUser(string in0, string in1) {
            object[] results = this.Invoke("getUser", new object[] {
                        in0,
                        in1});
            // Returns null when the reply value is null, through the reference cast.
            return ((RemoteUser)(results[0]));
        }
        
        public void getUserAsync(string in0, string in1) {
            this.getUserAsync(in0, in1, null);
        }
        
        public void getUserAsync(string in0, string in1, object userState) {
            if ((this.getUserOperationCompleted == null)) {
                this.getUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserOperationCompleted);
            }
            this.InvokeAsync("getUser", new object[] {
                        in0,
                        in1}, this.getUserOperationCompleted, userState);
        }
        
        private void OngetUserOperationCompleted(object arg) {
            if ((this.getUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserCompleted(this, new getUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes two strings and returns a bool read from isPluginEnabledReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isPluginEnabledReturn")]
        public bool isPluginEnabled(string in0, string in1) {
            object[] results = this.Invoke("isPluginEnabled", new object[] {
                        in0,
                        in1});
            // The bool is unboxed directly, so a reply element of another type throws
            // InvalidCastException here.
            return ((bool)(results[0]));
        }
        
        public void isPluginEnabledAsync(string in0, string in1) {
            this.isPluginEnabledAsync(in0, in1, null);
        }
        
        public void isPluginEnabledAsync(string in0, string in1, object userState) {
            if ((this.isPluginEnabledOperationCompleted == null)) {
                this.isPluginEnabledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisPluginEnabledOperationCompleted);
            }
            // Two string arguments, forwarded in declaration order to the async call.
            this.InvokeAsync("isPluginEnabled", new object[] {
                        in0,
                        in1}, this.isPluginEnabledOperationCompleted, userState);
        }
        
        private void OnisPluginEnabledOperationCompleted(object arg) {
            if ((this.isPluginEnabledCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isPluginEnabledCompleted(this, new isPluginEnabledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes a single string and returns a RemoteClusterInformation from
        /// getClusterInformationReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getClusterInformationReturn")]
        public RemoteClusterInformation getClusterInformation(string in0) {
            object[] results = this.Invoke("getClusterInformation", new object[] {
                        in0});
            // A null reply value gives a null result, which callers must handle.
            return ((RemoteClusterInformation)(results[0]));
        }
        
        public void getClusterInformationAsync(string in0) {
            this.getClusterInformationAsync(in0, null);
        }
        
        public void getClusterInformationAsync(string in0, object userState) {
            if ((this.getClusterInformationOperationCompleted == null)) {
                this.getClusterInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetClusterInformationOperationCompleted);
            }
            // One-entry argument array, as in the blocking getClusterInformation.
            this.InvokeAsync("getClusterInformation", new object[] {
                        in0}, this.getClusterInformationOperationCompleted, userState);
        }
        
        private void OngetClusterInformationOperationCompleted(object arg) {
            if ((this.getClusterInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getClusterInformationCompleted(this, new getClusterInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Given a string and a long, returns a RemoteAttachment array from getAttachmentsReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAttachmentsReturn")]
        public RemoteAttachment[] getAttachments(string in0, long in1) {
            object[] results = this.Invoke("getAttachments", new object[] {
                        in0,
                        in1});
            // Any length, including zero, passes this cast; a null reply stays null.
            return ((RemoteAttachment[])(results[0]));
        }
        
        public void getAttachmentsAsync(string in0, long in1) {
            this.getAttachmentsAsync(in0, in1, null);
        }
        
        public void getAttachmentsAsync(string in0, long in1, object userState) {
            if ((this.getAttachmentsOperationCompleted == null)) {
                this.getAttachmentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentsOperationCompleted);
            }
            // The long identifier travels as a boxed long, the same as in the blocking call.
            this.InvokeAsync("getAttachments", new object[] {
                        in0,
                        in1}, this.getAttachmentsOperationCompleted, userState);
        }
        
        private void OngetAttachmentsOperationCompleted(object arg) {
            if ((this.getAttachmentsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getAttachmentsCompleted(this, new getAttachmentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Uploads a byte array together with a RemoteAttachment and a long. The base64Binary data
        /// type makes the bytes travel as base64 text: a 1,000-byte array becomes 1,336 characters,
        /// since 334 groups of up to three bytes are each written as four characters, the last one
        /// padded. The whole array is held in memory and sent in one request body.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAttachmentReturn")]
        public RemoteAttachment addAttachment(string in0, long in1, RemoteAttachment in2, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in3) {
            // Four positional arguments; the bytes must stay last to keep their base64Binary
            // mapping on the fourth parameter.
            object[] results = this.Invoke("addAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Returns the RemoteAttachment from the reply, not the in2 object that was sent.
            return ((RemoteAttachment)(results[0]));
        }
        
        public void addAttachmentAsync(string in0, long in1, RemoteAttachment in2, byte[] in3) {
            this.addAttachmentAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// in3 is the same array reference the caller holds until the request is serialized, so
        /// changing it after this call starts can alter what is sent.
        /// </summary>
        public void addAttachmentAsync(string in0, long in1, RemoteAttachment in2, byte[] in3, object userState) {
            if ((this.addAttachmentOperationCompleted == null)) {
                this.addAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAttachmentOperationCompleted);
            }
            // Sent under the message name addAttachment; the overload without the long uses
            // addAttachment1.
            this.InvokeAsync("addAttachment", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addAttachmentOperationCompleted, userState);
        }
        
        private void OnaddAttachmentOperationCompleted(object arg) {
            if ((this.addAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addAttachmentCompleted(this, new addAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// MessageName addAttachment1 separates this three-argument overload from the four-argument
        /// one, and the Invoke and InvokeAsync strings must match it. Both overloads read their
        /// result from the addAttachmentReturn element.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="addAttachment1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAttachmentReturn")]
        public RemoteAttachment addAttachment(string in0, RemoteAttachment in1, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in2) {
            // No long argument here: the RemoteAttachment comes second and the base64 bytes third.
            object[] results = this.Invoke("addAttachment1", new object[] {
                        in0,
                        in1,
                        in2});
            // Same return handling as the four-argument overload.
            return ((RemoteAttachment)(results[0]));
        }
        
        public void addAttachment1Async(string in0, RemoteAttachment in1, byte[] in2) {
            // Named addAttachment1Async so its completion event, addAttachment1Completed, stays
            // distinct.
            this.addAttachment1Async(in0, in1, in2, null);
        }
        
        public void addAttachment1Async(string in0, RemoteAttachment in1, byte[] in2, object userState) {
            if ((this.addAttachment1OperationCompleted == null)) {
                this.addAttachment1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAttachment1OperationCompleted);
            }
            this.InvokeAsync("addAttachment1", new object[] {
                        in0,
                        in1,
                        in2}, this.addAttachment1OperationCompleted, userState);
        }
        
        private void OnaddAttachment1OperationCompleted(object arg) {
            if ((this.addAttachment1Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Completions of the three-argument overload go only to addAttachment1Completed.
                this.addAttachment1Completed(this, new addAttachment1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes a string, a long and a string and returns a bool from removeAttachmentReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAttachmentReturn")]
        public bool removeAttachment(string in0, long in1, string in2) {
            object[] results = this.Invoke("removeAttachment", new object[] {
                        in0,
                        in1,
                        in2});
            // The bool is unboxed, so a null reply element would throw rather than read as false.
            return ((bool)(results[0]));
        }
        
        public void removeAttachmentAsync(string in0, long in1, string in2) {
            this.removeAttachmentAsync(in0, in1, in2, null);
        }
        
        public void removeAttachmentAsync(string in0, long in1, string in2, object userState) {
            if ((this.removeAttachmentOperationCompleted == null)) {
                this.removeAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAttachmentOperationCompleted);
            }
            // Argument order string, long, string, matching the blocking call.
            this.InvokeAsync("removeAttachment", new object[] {
                        in0,
                        in1,
                        in2}, this.removeAttachmentOperationCompleted, userState);
        }
        
        private void OnremoveAttachmentOperationCompleted(object arg) {
            if ((this.removeAttachmentCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeAttachmentCompleted(this, new removeAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes a string, a long and a string and returns one RemoteContentPermissionSet from
        /// getContentPermissionSetReturn; the plural getContentPermissionSets drops the last string
        /// and returns an array.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getContentPermissionSetReturn")]
        public RemoteContentPermissionSet getContentPermissionSet(string in0, long in1, string in2) {
            object[] results = this.Invoke("getContentPermissionSet", new object[] {
                        in0,
                        in1,
                        in2});
            // A null reply value yields a null set through this cast.
            return ((RemoteContentPermissionSet)(results[0]));
        }
        
        public void getContentPermissionSetAsync(string in0, long in1, string in2) {
            this.getContentPermissionSetAsync(in0, in1, in2, null);
        }
        
        public void getContentPermissionSetAsync(string in0, long in1, string in2, object userState) {
            if ((this.getContentPermissionSetOperationCompleted == null)) {
                this.getContentPermissionSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContentPermissionSetOperationCompleted);
            }
            // Mixed argument types, so swapping in1 with in0 or in2 fails to compile, but swapping
            // in0 and in2 does not.
            this.InvokeAsync("getContentPermissionSet", new object[] {
                        in0,
                        in1,
                        in2}, this.getContentPermissionSetOperationCompleted, userState);
        }
        
        private void OngetContentPermissionSetOperationCompleted(object arg) {
            if ((this.getContentPermissionSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getContentPermissionSetCompleted(this, new getContentPermissionSetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Given a string and a long, returns an array of RemoteContentPermissionSet from
        /// getContentPermissionSetsReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getContentPermissionSetsReturn")]
        public RemoteContentPermissionSet[] getContentPermissionSets(string in0, long in1) {
            object[] results = this.Invoke("getContentPermissionSets", new object[] {
                        in0,
                        in1});
            // An empty array and a null reply reach the caller as different values.
            return ((RemoteContentPermissionSet[])(results[0]));
        }
        
        public void getContentPermissionSetsAsync(string in0, long in1) {
            this.getContentPermissionSetsAsync(in0, in1, null);
        }
        
        public void getContentPermissionSetsAsync(string in0, long in1, object userState) {
            if ((this.getContentPermissionSetsOperationCompleted == null)) {
                this.getContentPermissionSetsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetContentPermissionSetsOperationCompleted);
            }
            this.InvokeAsync("getContentPermissionSets", new object[] {
                        in0,
                        in1}, this.getContentPermissionSetsOperationCompleted, userState);
        }
        
        private void OngetContentPermissionSetsOperationCompleted(object arg) {
            if ((this.getContentPermissionSetsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // getContentPermissionSetsCompleted is raised separately from the singular
                // getContentPermissionSetCompleted.
                this.getContentPermissionSetsCompleted(this, new getContentPermissionSetsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Given a string and a long, returns a RemoteComment array from getCommentsReturn, unlike
        /// getComment, which returns a single comment for the same argument types.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCommentsReturn")]
        public RemoteComment[] getComments(string in0, long in1) {
            object[] results = this.Invoke("getComments", new object[] {
                        in0,
                        in1});
            // Any array length passes this cast, including zero.
            return ((RemoteComment[])(results[0]));
        }
        
        /// <summary>
        /// Forwards to the three-argument getCommentsAsync with a null userState, so this call
        /// cannot be targeted by CancelAsync.
        /// </summary>
        public void getCommentsAsync(string in0, long in1) {
            this.getCommentsAsync(in0, in1, null);
        }
    }
}
