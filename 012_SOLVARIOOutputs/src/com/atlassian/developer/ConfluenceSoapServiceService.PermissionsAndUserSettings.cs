/*
 * Exposes remote SOAP operations on global and space permissions, users, passwords and per-user
 * preference values as methods of an HTTP client proxy, with blocking calls and event-based
 * asynchronous calls. A blocking call hands the operation name and a positional argument array to
 * the inherited Invoke, which serializes an RPC-style request, waits for the reply and returns the
 * decoded values; only the first value is read and cast to the method's return type. An
 * asynchronous call creates its SendOrPostCallback field on first use, passes it to InvokeAsync
 * with an optional caller state, and a matching private handler later wraps the completion data in
 * a typed event argument. That handler raises the public completion event only when a handler is
 * attached, so the event must be subscribed before the call starts.
 */
namespace SOLVARIO.Outputs.com.atlassian.developer {
    using System.Xml.Serialization;
    using System.Web.Services.Protocols;
    using System.Xml.Schema;
    using System.Web.Services;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {

        /// <summary>
        /// Completion callback for an addGlobalPermission call started through InvokeAsync; the
        /// base class passes an InvokeCompletedEventArgs carrying the decoded results, any
        /// exception, the cancellation flag and the caller's state object.
        /// </summary>
        private void OnaddGlobalPermissionOperationCompleted(object arg) {
            // With no subscriber the completion is dropped: the result and any error are discarded
            // and nothing is thrown, so a caller that attaches to the event after starting the
            // call can miss the outcome.
            if ((this.addGlobalPermissionCompleted != null)) {
                // The cast matches the argument type the base class gives its completion
                // callbacks; any other object here would throw InvalidCastException.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are forwarded unchanged in that order,
                // and this proxy instance becomes the event sender.
                this.addGlobalPermissionCompleted(this, new addGlobalPermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Marks an RPC-style SOAP operation: the empty first argument becomes the SOAPAction
        /// header value, and the request and response wrapper elements are given different XML
        /// namespaces; the return attribute names the reply element the bool is read from.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousUsePermissionReturn")]
        public bool addAnonymousUsePermission(string in0) {
            // Invoke finds the operation by this string among the class's SOAP methods, so the
            // string must keep matching the C# method name; the call blocks until the reply
            // arrives, failing with SoapException on a server fault or WebException on a transport
            // error or when Timeout elapses.
            object[] results = this.Invoke("addAnonymousUsePermission", new object[] {
                        in0});
            // Unboxing results[0] to bool throws NullReferenceException if the reply carried no
            // value, rather than yielding false.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Shorthand that passes null as the user state, so the completion args for this call
        /// report a null UserState.
        /// </summary>
        public void addAnonymousUsePermissionAsync(string in0) {
            this.addAnonymousUsePermissionAsync(in0, null);
        }
        
        /// <summary>
        /// Returns as soon as the request is queued; the outcome is available only through the
        /// completion event raised by OnaddAnonymousUsePermissionOperationCompleted.
        /// </summary>
        public void addAnonymousUsePermissionAsync(string in0, object userState) {
            // The delegate is built on the first asynchronous call and then kept in the field, so
            // later calls reuse one delegate instead of allocating a new one each time.
            if ((this.addAnonymousUsePermissionOperationCompleted == null)) {
                this.addAnonymousUsePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousUsePermissionOperationCompleted);
            }
            // Sends the same operation name and argument layout as the blocking form; userState
            // travels untouched to the completion args, so a caller running several of these calls
            // at once can tell the replies apart.
            this.InvokeAsync("addAnonymousUsePermission", new object[] {
                        in0}, this.addAnonymousUsePermissionOperationCompleted, userState);
        }
        
        /// <summary>
        /// InvokeAsync posts this callback through the synchronization context captured when the
        /// call started, so in a UI application it runs on the UI thread and handlers can update
        /// controls directly.
        /// </summary>
        private void OnaddAnonymousUsePermissionOperationCompleted(object arg) {
            // The event field is tested before anything else is done, so an unobserved completion
            // costs only this check.
            if ((this.addAnonymousUsePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args are created only here, after a handler is known to exist, so
                // nothing is allocated for completions nobody listens to.
                this.addAnonymousUsePermissionCompleted(this, new addAnonymousUsePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addAnonymousViewUserProfilePermissionReturn")]
        public bool addAnonymousViewUserProfilePermission(string in0) {
            // The single string is wrapped in a one-element array; Invoke expects one entry per
            // declared parameter, so a parameter added to the signature must also be added here in
            // the same position.
            object[] results = this.Invoke("addAnonymousViewUserProfilePermission", new object[] {
                        in0});
            // Only the first decoded element is read; its cast to bool must agree with the return
            // type the attribute above maps from the reply.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Every call made through this overload carries the same null state, so several
        /// outstanding calls cannot be told apart in the completion handler.
        /// </summary>
        public void addAnonymousViewUserProfilePermissionAsync(string in0) {
            this.addAnonymousViewUserProfilePermissionAsync(in0, null);
        }
        
        /// <summary>
        /// Each operation has its own callback field and event, so completions of this call never
        /// reach handlers attached to the remove counterpart even when both run together.
        /// </summary>
        public void addAnonymousViewUserProfilePermissionAsync(string in0, object userState) {
            if ((this.addAnonymousViewUserProfilePermissionOperationCompleted == null)) {
                this.addAnonymousViewUserProfilePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddAnonymousViewUserProfilePermissionOperationCompleted);
            }
            // Failures during the exchange are reported through the Error value handed to the
            // completion handler instead of being thrown from this method.
            this.InvokeAsync("addAnonymousViewUserProfilePermission", new object[] {
                        in0}, this.addAnonymousViewUserProfilePermissionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards completion of an addAnonymousViewUserProfilePermission call to its public
        /// event, under the same subscriber check as the other handlers.
        /// </summary>
        private void OnaddAnonymousViewUserProfilePermissionOperationCompleted(object arg) {
            if ((this.addAnonymousViewUserProfilePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The boolean reply reaches the subscriber inside the Results array forwarded
                // here; this handler does not cast or inspect it.
                this.addAnonymousViewUserProfilePermissionCompleted(this, new addAnonymousViewUserProfilePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAnonymousViewUserProfilePermissionReturn")]
        public bool removeAnonymousViewUserProfilePermission(string in0) {
            // Same one-string shape as the add operation; only the operation name differs, so
            // confusing the two strings would silently send the opposite request.
            object[] results = this.Invoke("removeAnonymousViewUserProfilePermission", new object[] {
                        in0});
            // A missing value in the reply makes this unboxing throw instead of returning false.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Delegates to the four-argument form with a null user state; no work is done here beyond
        /// that.
        /// </summary>
        public void removeAnonymousViewUserProfilePermissionAsync(string in0) {
            this.removeAnonymousViewUserProfilePermissionAsync(in0, null);
        }
        
        /// <summary>
        /// Repeated starts before earlier replies arrive share one cached delegate; completions are
        /// told apart only by the user state each call supplied.
        /// </summary>
        public void removeAnonymousViewUserProfilePermissionAsync(string in0, object userState) {
            if ((this.removeAnonymousViewUserProfilePermissionOperationCompleted == null)) {
                this.removeAnonymousViewUserProfilePermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAnonymousViewUserProfilePermissionOperationCompleted);
            }
            // The argument array is built anew on each call, so later changes to the caller's
            // variables do not affect a request already started.
            this.InvokeAsync("removeAnonymousViewUserProfilePermission", new object[] {
                        in0}, this.removeAnonymousViewUserProfilePermissionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Invoked once per finished removeAnonymousViewUserProfilePermission request, whether it
        /// succeeded, failed or was cancelled.
        /// </summary>
        private void OnremoveAnonymousViewUserProfilePermissionOperationCompleted(object arg) {
            if ((this.removeAnonymousViewUserProfilePermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Cancelled comes from the base class when CancelAsync is called with this call's
                // user state before the reply arrives.
                this.removeAnonymousViewUserProfilePermissionCompleted(this, new removeAnonymousViewUserProfilePermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeGlobalPermissionReturn")]
        public bool removeGlobalPermission(string in0, string in1, string in2) {
            // The three strings are sent in the order in0, in1, in2; swapping entries in this
            // array still compiles, since all share one type, but changes which value the server
            // receives for each parameter.
            object[] results = this.Invoke("removeGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2});
            // The boolean reply is returned as decoded, with no mapping of false into an
            // exception.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Passes the three strings through unchanged and adds a null user state.
        /// </summary>
        public void removeGlobalPermissionAsync(string in0, string in1, string in2) {
            this.removeGlobalPermissionAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Because the callback field is created lazily, the first asynchronous call on a new proxy
        /// instance is the one that allocates the delegate.
        /// </summary>
        public void removeGlobalPermissionAsync(string in0, string in1, string in2, object userState) {
            if ((this.removeGlobalPermissionOperationCompleted == null)) {
                this.removeGlobalPermissionOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveGlobalPermissionOperationCompleted);
            }
            // The argument order here must match the blocking removeGlobalPermission exactly,
            // since the server sees both through the same operation.
            this.InvokeAsync("removeGlobalPermission", new object[] {
                        in0,
                        in1,
                        in2}, this.removeGlobalPermissionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs after removeGlobalPermission completes; a missing subscriber means any server fault
        /// for this call goes unseen.
        /// </summary>
        private void OnremoveGlobalPermissionOperationCompleted(object arg) {
            if ((this.removeGlobalPermissionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // UserState is passed back as the same object reference the caller gave to
                // removeGlobalPermissionAsync.
                this.removeGlobalPermissionCompleted(this, new removeGlobalPermissionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addPermissionsToSpaceReturn")]
        public bool addPermissionsToSpace(string in0, string[] in1, string in2, string in3) {
            // The string array in1 is one entry of the object array, not spread into it; for in1 =
            // {"a","b"} the array still has four entries, the second being the two-element array.
            object[] results = this.Invoke("addPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Cast to bool follows the same rule as the other boolean operations: no value in the
            // reply throws on unboxing.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Shorthand taking the array by reference; the array is serialized later on the request
        /// thread, so changing its contents before the request is written may change what is sent.
        /// </summary>
        public void addPermissionsToSpaceAsync(string in0, string[] in1, string in2, string in3) {
            this.addPermissionsToSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// The four-argument layout, including the array in the second position, must stay
        /// identical between this method and the blocking one.
        /// </summary>
        public void addPermissionsToSpaceAsync(string in0, string[] in1, string in2, string in3, object userState) {
            if ((this.addPermissionsToSpaceOperationCompleted == null)) {
                this.addPermissionsToSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddPermissionsToSpaceOperationCompleted);
            }
            // The caller's array is placed into the request array as is; no copy is made here.
            this.InvokeAsync("addPermissionsToSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.addPermissionsToSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for addPermissionsToSpace; the typed args are built only when a
        /// handler is attached.
        /// </summary>
        private void OnaddPermissionsToSpaceOperationCompleted(object arg) {
            if ((this.addPermissionsToSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addPermissionsToSpaceCompleted(this, new addPermissionsToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePermissionFromSpaceReturn")]
        public bool removePermissionFromSpace(string in0, string in1, string in2, string in3) {
            // Takes a single string in the second position where addPermissionsToSpace takes an
            // array, so the two operations are not symmetric in their arguments.
            object[] results = this.Invoke("removePermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The boolean result comes from the first decoded element of the reply, as elsewhere.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Forwards all four strings with a null user state.
        /// </summary>
        public void removePermissionFromSpaceAsync(string in0, string in1, string in2, string in3) {
            this.removePermissionFromSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Uses its own cached delegate, separate from the add operation's, so the two kinds of
        /// completion are delivered to different events.
        /// </summary>
        public void removePermissionFromSpaceAsync(string in0, string in1, string in2, string in3, object userState) {
            if ((this.removePermissionFromSpaceOperationCompleted == null)) {
                this.removePermissionFromSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePermissionFromSpaceOperationCompleted);
            }
            this.InvokeAsync("removePermissionFromSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.removePermissionFromSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Hands the outcome of removePermissionFromSpace to subscribers, with the sender set to
        /// this proxy.
        /// </summary>
        private void OnremovePermissionFromSpaceOperationCompleted(object arg) {
            if ((this.removePermissionFromSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removePermissionFromSpaceCompleted(this, new removePermissionFromSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("editUserReturn")]
        public bool editUser(string in0, RemoteUser in1) {
            // in1 is a RemoteUser object written into the request by the serializer according to
            // that type's own mapping; the proxy does not check it, and a null object is handed to
            // the serializer unchanged.
            object[] results = this.Invoke("editUser", new object[] {
                        in0,
                        in1});
            // The server's boolean answer is returned directly, so an unsuccessful edit that the
            // server reports as false does not throw here.
            return ((bool)(results[0]));
        }

        /// <summary>
        /// Null user state again; use the three-argument form when several edits may be outstanding
        /// at once.
        /// </summary>
        public void editUserAsync(string in0, RemoteUser in1) {
            this.editUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// The RemoteUser reference is stored in the request array, so the object's state when the
        /// request is serialized is what gets sent.
        /// </summary>
        public void editUserAsync(string in0, RemoteUser in1, object userState) {
            if ((this.editUserOperationCompleted == null)) {
                this.editUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OneditUserOperationCompleted);
            }
            this.InvokeAsync("editUser", new object[] {
                        in0,
                        in1}, this.editUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the editUser outcome; if the call failed, Error is set and any handler reading
        /// the result must account for that.
        /// </summary>
        private void OneditUserOperationCompleted(object arg) {
            if ((this.editUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.editUserCompleted(this, new editUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isActiveUserReturn")]
        public bool isActiveUser(string in0, string in1) {
            // Two strings, sent positionally, and a boolean answer; the same two-string shape is
            // used by hasUser and getUserInformation.
            object[] results = this.Invoke("isActiveUser", new object[] {
                        in0,
                        in1});
            // Unboxing to bool throws NullReferenceException when the reply holds no value.
            return ((bool)(results[0]));
        }
        
        public void isActiveUserAsync(string in0, string in1) {
            this.isActiveUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts isActiveUser in the background and reports through its own completion event.
        /// </summary>
        public void isActiveUserAsync(string in0, string in1, object userState) {
            if ((this.isActiveUserOperationCompleted == null)) {
                this.isActiveUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisActiveUserOperationCompleted);
            }
            this.InvokeAsync("isActiveUser", new object[] {
                        in0,
                        in1}, this.isActiveUserOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises isActiveUserCompleted on the context captured at call start, only when a handler
        /// is attached.
        /// </summary>
        private void OnisActiveUserOperationCompleted(object arg) {
            if ((this.isActiveUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isActiveUserCompleted(this, new isActiveUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getActiveUsersReturn")]
        public string[] getActiveUsers(string in0, bool in1) {
            // The bool in1 is boxed into the object array and written with its schema type,
            // distinguishing it from the string in the first slot.
            object[] results = this.Invoke("getActiveUsers", new object[] {
                        in0,
                        in1});
            // A reference-type cast: if the reply holds no array the caller gets null rather than
            // an exception, so it must check before iterating; a reply of another shape throws
            // InvalidCastException.
            return ((string[])(results[0]));
        }
        
        public void getActiveUsersAsync(string in0, bool in1) {
            this.getActiveUsersAsync(in0, in1, null);
        }
        
        /// <summary>
        /// The bool flag travels boxed in the request array exactly as in the blocking form.
        /// </summary>
        public void getActiveUsersAsync(string in0, bool in1, object userState) {
            if ((this.getActiveUsersOperationCompleted == null)) {
                this.getActiveUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetActiveUsersOperationCompleted);
            }
            // The string and bool are kept in declared order; reversing them would fail at
            // serialization instead of compiling into a wrong request, since the types differ.
            this.InvokeAsync("getActiveUsers", new object[] {
                        in0,
                        in1}, this.getActiveUsersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps the completion of getActiveUsers; the string array in Results reaches the
        /// subscriber only through the typed args.
        /// </summary>
        private void OngetActiveUsersOperationCompleted(object arg) {
            if ((this.getActiveUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getActiveUsersCompleted(this, new getActiveUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("changeMyPasswordReturn")]
        public bool changeMyPassword(string in0, string in1, string in2) {
            // Three strings in fixed positions; changeUserPassword uses the same shape, so the two
            // calls differ only in the operation name sent to the server.
            object[] results = this.Invoke("changeMyPassword", new object[] {
                        in0,
                        in1,
                        in2});
            // Returns the server's boolean answer; a refusal reported as false does not throw.
            return ((bool)(results[0]));
        }
        
        public void changeMyPasswordAsync(string in0, string in1, string in2) {
            this.changeMyPasswordAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Starts changeMyPassword in the background; callers learn the outcome only via
        /// changeMyPasswordCompleted.
        /// </summary>
        public void changeMyPasswordAsync(string in0, string in1, string in2, object userState) {
            if ((this.changeMyPasswordOperationCompleted == null)) {
                this.changeMyPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangeMyPasswordOperationCompleted);
            }
            this.InvokeAsync("changeMyPassword", new object[] {
                        in0,
                        in1,
                        in2}, this.changeMyPasswordOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the changeMyPassword outcome; with no handler attached, a failed password
        /// change goes unreported.
        /// </summary>
        private void OnchangeMyPasswordOperationCompleted(object arg) {
            if ((this.changeMyPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.changeMyPasswordCompleted(this, new changeMyPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("changeUserPasswordReturn")]
        public bool changeUserPassword(string in0, string in1, string in2) {
            // Keeps the same three-string layout as changeMyPassword but names a different
            // operation, so the string literal is the only thing separating the two requests.
            object[] results = this.Invoke("changeUserPassword", new object[] {
                        in0,
                        in1,
                        in2});
            return ((bool)(results[0]));
        }
        
        public void changeUserPasswordAsync(string in0, string in1, string in2) {
            this.changeUserPasswordAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Reuses the cached changeUserPassword delegate once it exists; the first call on the
        /// instance creates it.
        /// </summary>
        public void changeUserPasswordAsync(string in0, string in1, string in2, object userState) {
            if ((this.changeUserPasswordOperationCompleted == null)) {
                this.changeUserPasswordOperationCompleted = new System.Threading.SendOrPostCallback(this.OnchangeUserPasswordOperationCompleted);
            }
            this.InvokeAsync("changeUserPassword", new object[] {
                        in0,
                        in1,
                        in2}, this.changeUserPasswordOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for changeUserPassword, raising its own event rather than the one for
        /// changeMyPassword.
        /// </summary>
        private void OnchangeUserPasswordOperationCompleted(object arg) {
            if ((this.changeUserPasswordCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.changeUserPasswordCompleted(this, new changeUserPasswordCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserInformationReturn")]
        public bool setUserInformation(string in0, RemoteUserInformation in1) {
            // Sends a RemoteUserInformation object as the second argument, serialized by that
            // type's mapping.
            object[] results = this.Invoke("setUserInformation", new object[] {
                        in0,
                        in1});
            // The boolean result is taken from the first reply element.
            return ((bool)(results[0]));
        }
        
        public void setUserInformationAsync(string in0, RemoteUserInformation in1) {
            this.setUserInformationAsync(in0, in1, null);
        }
        
        /// <summary>
        /// The information object is placed by reference into the request array and serialized when
        /// the request is written.
        /// </summary>
        public void setUserInformationAsync(string in0, RemoteUserInformation in1, object userState) {
            if ((this.setUserInformationOperationCompleted == null)) {
                this.setUserInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserInformationOperationCompleted);
            }
            this.InvokeAsync("setUserInformation", new object[] {
                        in0,
                        in1}, this.setUserInformationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the setUserInformation outcome to subscribers, under the same subscriber check
        /// as the other handlers.
        /// </summary>
        private void OnsetUserInformationOperationCompleted(object arg) {
            if ((this.setUserInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setUserInformationCompleted(this, new setUserInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserInformationReturn")]
        public RemoteUserInformation getUserInformation(string in0, string in1) {
            // Same two-string layout as isActiveUser, but the reply is a structured object rather
            // than a flag.
            object[] results = this.Invoke("getUserInformation", new object[] {
                        in0,
                        in1});
            // A reference-type cast, so an absent value yields null for the caller instead of an
            // exception.
            return ((RemoteUserInformation)(results[0]));
        }

        public void getUserInformationAsync(string in0, string in1) {
            this.getUserInformationAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts getUserInformation; the decoded object reaches callers only through the
        /// completion args.
        /// </summary>
        public void getUserInformationAsync(string in0, string in1, object userState) {
            if ((this.getUserInformationOperationCompleted == null)) {
                this.getUserInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserInformationOperationCompleted);
            }
            this.InvokeAsync("getUserInformation", new object[] {
                        in0,
                        in1}, this.getUserInformationOperationCompleted, userState);
        }
        
        /// <summary>
        /// Passes the raw Results array on; extracting and casting the RemoteUserInformation is
        /// left to the typed args.
        /// </summary>
        private void OngetUserInformationOperationCompleted(object arg) {
            if ((this.getUserInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserInformationCompleted(this, new getUserInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserPreferenceBooleanReturn")]
        public bool setUserPreferenceBoolean(string in0, string in1, string in2, bool in3) {
            // The bool in3 is boxed as the fourth entry after three strings, so the parameter
            // order in this array decides which value lands where.
            object[] results = this.Invoke("setUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The answer is whether the server reports the preference as stored.
            return ((bool)(results[0]));
        }
        
        public void setUserPreferenceBooleanAsync(string in0, string in1, string in2, bool in3) {
            this.setUserPreferenceBooleanAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Keeps the same four-argument order as the blocking form, including the bool last.
        /// </summary>
        public void setUserPreferenceBooleanAsync(string in0, string in1, string in2, bool in3, object userState) {
            if ((this.setUserPreferenceBooleanOperationCompleted == null)) {
                this.setUserPreferenceBooleanOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserPreferenceBooleanOperationCompleted);
            }
            this.InvokeAsync("setUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setUserPreferenceBooleanOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises setUserPreferenceBooleanCompleted when subscribed; otherwise the outcome is lost.
        /// </summary>
        private void OnsetUserPreferenceBooleanOperationCompleted(object arg) {
            if ((this.setUserPreferenceBooleanCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setUserPreferenceBooleanCompleted(this, new setUserPreferenceBooleanCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserPreferenceBooleanReturn")]
        public bool getUserPreferenceBoolean(string in0, string in1, string in2) {
            // Reads a boolean preference through three positional string arguments.
            object[] results = this.Invoke("getUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxing to bool throws NullReferenceException when the reply carries no value.
            return ((bool)(results[0]));
        }
        
        public void getUserPreferenceBooleanAsync(string in0, string in1, string in2) {
            this.getUserPreferenceBooleanAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Async form of getUserPreferenceBoolean with its own delegate and event.
        /// </summary>
        public void getUserPreferenceBooleanAsync(string in0, string in1, string in2, object userState) {
            if ((this.getUserPreferenceBooleanOperationCompleted == null)) {
                this.getUserPreferenceBooleanOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserPreferenceBooleanOperationCompleted);
            }
            this.InvokeAsync("getUserPreferenceBoolean", new object[] {
                        in0,
                        in1,
                        in2}, this.getUserPreferenceBooleanOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the boolean preference reply, still inside the Results array, to subscribers.
        /// </summary>
        private void OngetUserPreferenceBooleanOperationCompleted(object arg) {
            if ((this.getUserPreferenceBooleanCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserPreferenceBooleanCompleted(this, new getUserPreferenceBooleanCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserPreferenceLongReturn")]
        public bool setUserPreferenceLong(string in0, string in1, string in2, long in3) {
            // in3 is a 64-bit long, so values beyond the int range such as 5000000000 are sent
            // intact.
            object[] results = this.Invoke("setUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Bool result from the first reply element, as in the other setters.
            return ((bool)(results[0]));
        }
        
        public void setUserPreferenceLongAsync(string in0, string in1, string in2, long in3) {
            this.setUserPreferenceLongAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Passes the long through boxed, exactly as the blocking form does.
        /// </summary>
        public void setUserPreferenceLongAsync(string in0, string in1, string in2, long in3, object userState) {
            if ((this.setUserPreferenceLongOperationCompleted == null)) {
                this.setUserPreferenceLongOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserPreferenceLongOperationCompleted);
            }
            this.InvokeAsync("setUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setUserPreferenceLongOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion handler for setUserPreferenceLong, raising its own event.
        /// </summary>
        private void OnsetUserPreferenceLongOperationCompleted(object arg) {
            if ((this.setUserPreferenceLongCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setUserPreferenceLongCompleted(this, new setUserPreferenceLongCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserPreferenceLongReturn")]
        public long getUserPreferenceLong(string in0, string in1, string in2) {
            // Reads the long-typed preference with the same three-string layout as the other
            // preference getters.
            object[] results = this.Invoke("getUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxing needs the decoded value to be a boxed long, which the serializer produces
            // from the declared return type; a null reply throws NullReferenceException.
            return ((long)(results[0]));
        }
        
        public void getUserPreferenceLongAsync(string in0, string in1, string in2) {
            this.getUserPreferenceLongAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Starts getUserPreferenceLong; the long value arrives through the completion args.
        /// </summary>
        public void getUserPreferenceLongAsync(string in0, string in1, string in2, object userState) {
            if ((this.getUserPreferenceLongOperationCompleted == null)) {
                this.getUserPreferenceLongOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserPreferenceLongOperationCompleted);
            }
            this.InvokeAsync("getUserPreferenceLong", new object[] {
                        in0,
                        in1,
                        in2}, this.getUserPreferenceLongOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the long preference reply without converting it.
        /// </summary>
        private void OngetUserPreferenceLongOperationCompleted(object arg) {
            if ((this.getUserPreferenceLongCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserPreferenceLongCompleted(this, new getUserPreferenceLongCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setUserPreferenceStringReturn")]
        public bool setUserPreferenceString(string in0, string in1, string in2, string in3) {
            // All four arguments are strings here, so their positions alone decide which is the
            // stored value.
            object[] results = this.Invoke("setUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Bool result taken from the first reply element.
            return ((bool)(results[0]));
        }
        
        public void setUserPreferenceStringAsync(string in0, string in1, string in2, string in3) {
            this.setUserPreferenceStringAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// The string value is sent as the fourth entry, after the three strings that select the
        /// preference.
        /// </summary>
        public void setUserPreferenceStringAsync(string in0, string in1, string in2, string in3, object userState) {
            if ((this.setUserPreferenceStringOperationCompleted == null)) {
                this.setUserPreferenceStringOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetUserPreferenceStringOperationCompleted);
            }
            this.InvokeAsync("setUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.setUserPreferenceStringOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises setUserPreferenceStringCompleted for subscribers.
        /// </summary>
        private void OnsetUserPreferenceStringOperationCompleted(object arg) {
            if ((this.setUserPreferenceStringCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setUserPreferenceStringCompleted(this, new setUserPreferenceStringCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserPreferenceStringReturn")]
        public string getUserPreferenceString(string in0, string in1, string in2) {
            // Reads a string preference with the shared three-string layout.
            object[] results = this.Invoke("getUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2});
            // A string cast passes null through, so a missing preference value reaches the caller
            // as null rather than an exception.
            return ((string)(results[0]));
        }
        
        public void getUserPreferenceStringAsync(string in0, string in1, string in2) {
            this.getUserPreferenceStringAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// Starts getUserPreferenceString with the caller's state for telling replies apart.
        /// </summary>
        public void getUserPreferenceStringAsync(string in0, string in1, string in2, object userState) {
            if ((this.getUserPreferenceStringOperationCompleted == null)) {
                this.getUserPreferenceStringOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserPreferenceStringOperationCompleted);
            }
            this.InvokeAsync("getUserPreferenceString", new object[] {
                        in0,
                        in1,
                        in2}, this.getUserPreferenceStringOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards the string preference reply, which may hold null, to subscribers.
        /// </summary>
        private void OngetUserPreferenceStringOperationCompleted(object arg) {
            if ((this.getUserPreferenceStringCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserPreferenceStringCompleted(this, new getUserPreferenceStringCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-" +
            "v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("hasUserReturn")]
        public bool hasUser(string in0, string in1) {
            // Two positional strings and a boolean answer, with the same argument shape as
            // isActiveUser.
            object[] results = this.Invoke("hasUser", new object[] {
                        in0,
                        in1});
            // Unboxing throws NullReferenceException if the reply holds no value.
            return ((bool)(results[0]));
        }
        
        /// <summary>
        /// Null user state, as with the other shorthand overloads.
        /// </summary>
        public void hasUserAsync(string in0, string in1) {
            this.hasUserAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts hasUser in the background with the given user state.
        /// </summary>
        public void hasUserAsync(string in0, string in1, object userState) {
            // The delegate is bound to OnhasUserOperationCompleted and cached for later calls on
            // this instance.
            if ((this.hasUserOperationCompleted == null)) {
                this.hasUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhasUserOperationCompleted);
            }
            // The two strings and the cached delegate go to InvokeAsync under the name hasUser,
            // which must match the blocking method's name.
            this.InvokeAsync("hasUser", new object[] {
                        in0,
                        in1}, this.hasUserOperationCompleted, userState);
        }
    }
}
