/*
 * Exposes a set of remote RPC-style SOAP operations as methods on an HTTP client proxy. Arguments
 * are strings and ints, plus one byte array, and replies are a bool, a string array, or typed
 * objects and arrays. Each operation follows one path: a blocking method packs its arguments in
 * order into an object array, sends them through the inherited Invoke, and casts element zero of
 * the reply. An Async pair starts the same request through InvokeAsync, and a private handler
 * turns the base class's completion data into an operation-specific event. The only state shared
 * between calls is one lazily created callback delegate per operation and the Completed events
 * that callers subscribe to.
 */
namespace SOLVARIO.Outputs.com.atlassian.developer {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Marks the call as RPC-style SOAP with an empty SOAPAction; the request is written in the
        /// first namespace and the reply is read in the second, so changing either stops messages
        /// from matching. The return attribute names the reply element the deserializer looks for,
        /// and in RPC style the parameter names in0 to in3 become element names on the wire, so
        /// renaming a parameter changes the request itself.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getTrashContentsReturn")]
        public RemoteContentSummaries getTrashContents(string in0, string in1, int in2, int in3) {
            // Invoke finds this operation's serialization metadata by the string name, which must
            // equal this method's own name, so the literal has to change with any rename. The
            // array is written positionally, so swapping in2 and in3 here would send each value
            // under the other's element. The call blocks until the reply is parsed; a server fault
            // surfaces as a SoapException.
            object[] results = this.Invoke("getTrashContents", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The reply's return value is at index zero; the cast throws InvalidCastException if
            // the deserialized element is of another type, and a nil return yields null.
            return ((RemoteContentSummaries)(results[0]));
        }
        
        /// <remarks/>
        public void getTrashContentsAsync(string in0, string in1, int in2, int in3) {
            // The shorter overload supplies null as the user state, so a completion started here
            // carries null in its UserState and cannot be told apart by state from other calls.
            this.getTrashContentsAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void getTrashContentsAsync(string in0, string in1, int in2, int in3, object userState) {
            // The callback delegate is built on the first async call and cached, so later calls
            // reuse it instead of allocating one per request.
            if ((this.getTrashContentsOperationCompleted == null)) {
                // The delegate targets the private handler below; InvokeAsync posts it through the
                // synchronization context that was current when the call started, so the Completed
                // event is raised on that context, such as a UI thread.
                this.getTrashContentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTrashContentsOperationCompleted);
            }
            // Returns at once while the request runs in the background; a server fault or
            // transport error is delivered through the callback's Error value rather than thrown
            // from here. The userState object travels with the call and comes back unchanged in
            // the completion args.
            this.InvokeAsync("getTrashContents", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getTrashContentsOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs when the background call ends, whether it succeeded, failed or was cancelled, and
        /// forwards the outcome to subscribers of this operation's Completed event.
        /// </summary>
        private void OngetTrashContentsOperationCompleted(object arg) {
            // If nobody is subscribed when the reply arrives, the result and any error are
            // discarded without trace; a handler attached after the call started still works if it
            // is attached before completion.
            if ((this.getTrashContentsCompleted != null)) {
                // The base class hands the callback its completion data as a plain object, so it
                // is cast back to reach the reply values, which hold the same positions as the
                // synchronous results array.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are copied into the operation's own args
                // type, which gives subscribers a typed view of element zero; when Error is set or
                // Cancelled is true, Results carries no usable reply.
                this.getTrashContentsCompleted(this, new getTrashContentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same RPC shape as the other operations: two strings go out as in0 and in1, and the
        /// emptyTrashReturn element carries one boolean.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("emptyTrashReturn")]
        public bool emptyTrash(string in0, string in1) {
            // Example: emptyTrash("a", "b") builds an object array of length two, written in order
            // as in0 = "a" and in1 = "b".
            object[] results = this.Invoke("emptyTrash", new object[] {
                        in0,
                        in1});
            // Unboxing to bool differs from the reference casts elsewhere: if the reply held no
            // value, results[0] would be null and this line would throw NullReferenceException
            // instead of returning false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void emptyTrashAsync(string in0, string in1) {
            // Delegates to the full overload so both entry points share one code path and one
            // cached callback.
            this.emptyTrashAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void emptyTrashAsync(string in0, string in1, object userState) {
            // This cache belongs to emptyTrash alone; each operation keeps its own field, so
            // completions never cross into another operation's event.
            if ((this.emptyTrashOperationCompleted == null)) {
                this.emptyTrashOperationCompleted = new System.Threading.SendOrPostCallback(this.OnemptyTrashOperationCompleted);
            }
            // The array length must equal the parameter count of the synchronous emptyTrash,
            // because InvokeAsync serializes by that method's signature, looked up through the
            // name string.
            this.InvokeAsync("emptyTrash", new object[] {
                        in0,
                        in1}, this.emptyTrashOperationCompleted, userState);
        }
        
        private void OnemptyTrashOperationCompleted(object arg) {
            if ((this.emptyTrashCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A new args object is built for each completion, so subscribers see only the
                // outcome of the call that just ended, even when several emptyTrash calls overlap.
                this.emptyTrashCompleted(this, new emptyTrashCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Neither string is checked on the client, so empty or null values are sent as they are
        /// and any rejection comes back from the server as a fault.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeSpaceReturn")]
        public bool removeSpace(string in0, string in1) {
            // The operation name and the two arguments go out in one blocking request; nothing is
            // retried if it fails.
            object[] results = this.Invoke("removeSpace", new object[] {
                        in0,
                        in1});
            // A false reply is returned as an ordinary value, not an exception, so callers must
            // test it; only faults are thrown.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeSpaceAsync(string in0, string in1) {
            // The null user state passed here is echoed back to removeSpaceCompleted subscribers.
            this.removeSpaceAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeSpaceAsync(string in0, string in1, object userState) {
            if ((this.removeSpaceOperationCompleted == null)) {
                // Built only once per proxy instance; later removeSpace async calls reuse the same
                // delegate.
                this.removeSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveSpaceOperationCompleted);
            }
            // When several removeSpace calls are in flight, a distinct userState per call lets one
            // handler match each reply to its request.
            this.InvokeAsync("removeSpace", new object[] {
                        in0,
                        in1}, this.removeSpaceOperationCompleted, userState);
        }
        
        private void OnremoveSpaceOperationCompleted(object arg) {
            // Without a subscriber the bool result, and any error, is dropped here.
            if ((this.removeSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers receive the server's bool through the typed args built from Results,
                // alongside Error and Cancelled.
                this.removeSpaceCompleted(this, new removeSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// deactivateUser and reactivateUser have the same signature and reply type; only the
        /// operation string and the return element name tell them apart, so an edit that copies one
        /// into the other must change both.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("deactivateUserReturn")]
        public bool deactivateUser(string in0, string in1) {
            // The two strings are sent in order as in0 and in1; swapping them at the call site
            // compiles, because both are strings, but sends each value under the other's element.
            object[] results = this.Invoke("deactivateUser", new object[] {
                        in0,
                        in1});
            // Same bool unboxing as the other bool operations, so a reply with no value throws
            // rather than reading as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void deactivateUserAsync(string in0, string in1) {
            // Forwards to the state-taking overload with null state.
            this.deactivateUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void deactivateUserAsync(string in0, string in1, object userState) {
            if ((this.deactivateUserOperationCompleted == null)) {
                // Cached per operation, so deactivateUser completions reach only
                // deactivateUserCompleted.
                this.deactivateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OndeactivateUserOperationCompleted);
            }
            // Non-blocking; a fault surfaces later through the args' Error, not here.
            this.InvokeAsync("deactivateUser", new object[] {
                        in0,
                        in1}, this.deactivateUserOperationCompleted, userState);
        }
        
        private void OndeactivateUserOperationCompleted(object arg) {
            if ((this.deactivateUserCompleted != null)) {
                // The cast relies on the base class handing over its completion data in this form.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.deactivateUserCompleted(this, new deactivateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Mirrors deactivateUser: two strings in, one boolean element reactivateUserReturn back.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("reactivateUserReturn")]
        public bool reactivateUser(string in0, string in1) {
            // The name literal must match this method's name for Invoke to find the right
            // metadata.
            object[] results = this.Invoke("reactivateUser", new object[] {
                        in0,
                        in1});
            // Callers must check the returned bool, since a false reply is not raised as an error.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void reactivateUserAsync(string in0, string in1) {
            this.reactivateUserAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void reactivateUserAsync(string in0, string in1, object userState) {
            // First async reactivateUser call creates the callback; later calls only read it.
            if ((this.reactivateUserOperationCompleted == null)) {
                this.reactivateUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnreactivateUserOperationCompleted);
            }
            // The caller's userState is passed through untouched and appears again in
            // reactivateUserCompleted's args.
            this.InvokeAsync("reactivateUser", new object[] {
                        in0,
                        in1}, this.reactivateUserOperationCompleted, userState);
        }
        
        private void OnreactivateUserOperationCompleted(object arg) {
            if ((this.reactivateUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Raised on the context captured at the start of the call, not necessarily the
                // thread the response arrived on.
                this.reactivateUserCompleted(this, new reactivateUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three string parameters travel as in0, in1 and in2 in that order.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renameUserReturn")]
        public bool renameUser(string in0, string in1, string in2) {
            // All three arguments share one type, so the compiler cannot catch a swapped pair; the
            // server would receive the values under the wrong element names.
            object[] results = this.Invoke("renameUser", new object[] {
                        in0,
                        in1,
                        in2});
            // As with the other bool operations, a missing value throws on unboxing instead of
            // returning false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void renameUserAsync(string in0, string in1, string in2) {
            // Supplies null state and keeps the three-string order of the synchronous call.
            this.renameUserAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void renameUserAsync(string in0, string in1, string in2, object userState) {
            if ((this.renameUserOperationCompleted == null)) {
                this.renameUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenameUserOperationCompleted);
            }
            // The three-element array must keep the same order as the synchronous renameUser,
            // since both are serialized by that method's metadata.
            this.InvokeAsync("renameUser", new object[] {
                        in0,
                        in1,
                        in2}, this.renameUserOperationCompleted, userState);
        }
        
        private void OnrenameUserOperationCompleted(object arg) {
            if ((this.renameUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers get renameUser's bool together with any error or cancellation flag.
                this.renameUserCompleted(this, new renameUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings in, a bool out, under the element name removeAllPermissionsForGroupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeAllPermissionsForGroupReturn")]
        public bool removeAllPermissionsForGroup(string in0, string in1) {
            // The whole operation happens in a single request; the client sends only what is in
            // this array.
            object[] results = this.Invoke("removeAllPermissionsForGroup", new object[] {
                        in0,
                        in1});
            // A false result is an ordinary return value, and only a server fault is thrown.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeAllPermissionsForGroupAsync(string in0, string in1) {
            this.removeAllPermissionsForGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeAllPermissionsForGroupAsync(string in0, string in1, object userState) {
            // The cache check runs on every async call, but the delegate is constructed only the
            // first time.
            if ((this.removeAllPermissionsForGroupOperationCompleted == null)) {
                this.removeAllPermissionsForGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveAllPermissionsForGroupOperationCompleted);
            }
            // The Async methods return void and give no handle, so
            // removeAllPermissionsForGroupCompleted is the only way to observe the outcome.
            this.InvokeAsync("removeAllPermissionsForGroup", new object[] {
                        in0,
                        in1}, this.removeAllPermissionsForGroupOperationCompleted, userState);
        }
        
        private void OnremoveAllPermissionsForGroupOperationCompleted(object arg) {
            if ((this.removeAllPermissionsForGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the four completion values into the operation's typed args before raising
                // the event.
                this.removeAllPermissionsForGroupCompleted(this, new removeAllPermissionsForGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// A string and an int: the int is boxed into the object array and written as an integer
        /// element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRecentlyUsedLabelsReturn")]
        public RemoteLabel[] getRecentlyUsedLabels(string in0, int in1) {
            // Zero or negative values for in1 are sent unchanged; there is no client-side range
            // check.
            object[] results = this.Invoke("getRecentlyUsedLabels", new object[] {
                        in0,
                        in1});
            // An empty list from the server gives a zero-length array, while a nil return gives
            // null, so callers need to handle both before iterating.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsAsync(string in0, int in1) {
            // Null state again; pass a state object through the other overload to tell overlapping
            // label queries apart.
            this.getRecentlyUsedLabelsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsAsync(string in0, int in1, object userState) {
            if ((this.getRecentlyUsedLabelsOperationCompleted == null)) {
                this.getRecentlyUsedLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRecentlyUsedLabelsOperationCompleted);
            }
            // Runs in the background and reports only through getRecentlyUsedLabelsCompleted.
            this.InvokeAsync("getRecentlyUsedLabels", new object[] {
                        in0,
                        in1}, this.getRecentlyUsedLabelsOperationCompleted, userState);
        }
        
        private void OngetRecentlyUsedLabelsOperationCompleted(object arg) {
            if ((this.getRecentlyUsedLabelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The label array reaches subscribers through the typed args rather than as a raw
                // object.
                this.getRecentlyUsedLabelsCompleted(this, new getRecentlyUsedLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Differs from getRecentlyUsedLabels by the extra string in1, which moves the int from in1
        /// to in2.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRecentlyUsedLabelsInSpaceReturn")]
        public RemoteLabel[] getRecentlyUsedLabelsInSpace(string in0, string in1, int in2) {
            // Positional order matters here: string, string, then int, matching the parameter
            // list.
            object[] results = this.Invoke("getRecentlyUsedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2});
            // Same array cast as the other label queries, so null and empty results must both be
            // handled.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsInSpaceAsync(string in0, string in1, int in2) {
            this.getRecentlyUsedLabelsInSpaceAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getRecentlyUsedLabelsInSpaceAsync(string in0, string in1, int in2, object userState) {
            if ((this.getRecentlyUsedLabelsInSpaceOperationCompleted == null)) {
                this.getRecentlyUsedLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRecentlyUsedLabelsInSpaceOperationCompleted);
            }
            // Example: getRecentlyUsedLabelsInSpaceAsync(s, k, 5, tag) sends three values and
            // later raises the Completed event with UserState equal to tag.
            this.InvokeAsync("getRecentlyUsedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.getRecentlyUsedLabelsInSpaceOperationCompleted, userState);
        }
        
        private void OngetRecentlyUsedLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getRecentlyUsedLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRecentlyUsedLabelsInSpaceCompleted(this, new getRecentlyUsedLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same shape as getRecentlyUsedLabels, one string and one int, but under its own operation
        /// name and reply element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMostPopularLabelsReturn")]
        public RemoteLabel[] getMostPopularLabels(string in0, int in1) {
            // The operation string selects the metadata, so this call cannot be routed through
            // another label method's name.
            object[] results = this.Invoke("getMostPopularLabels", new object[] {
                        in0,
                        in1});
            // The reply is cast to RemoteLabel[]; any other element type throws
            // InvalidCastException.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getMostPopularLabelsAsync(string in0, int in1) {
            this.getMostPopularLabelsAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getMostPopularLabelsAsync(string in0, int in1, object userState) {
            if ((this.getMostPopularLabelsOperationCompleted == null)) {
                this.getMostPopularLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMostPopularLabelsOperationCompleted);
            }
            // Example: getMostPopularLabelsAsync(s, 10, tag) sends the two values with the
            // callback; when the reply arrives, getMostPopularLabelsCompleted is raised with
            // UserState equal to tag.
            this.InvokeAsync("getMostPopularLabels", new object[] {
                        in0,
                        in1}, this.getMostPopularLabelsOperationCompleted, userState);
        }
        
        private void OngetMostPopularLabelsOperationCompleted(object arg) {
            if ((this.getMostPopularLabelsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // If no handler is attached at this moment, the popular-label result is lost.
                this.getMostPopularLabelsCompleted(this, new getMostPopularLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// String, string, int again, mirroring getRecentlyUsedLabelsInSpace with a different name
        /// and reply element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getMostPopularLabelsInSpaceReturn")]
        public RemoteLabel[] getMostPopularLabelsInSpace(string in0, string in1, int in2) {
            // Values are written in array order as in0, in1 and in2.
            object[] results = this.Invoke("getMostPopularLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2});
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getMostPopularLabelsInSpaceAsync(string in0, string in1, int in2) {
            this.getMostPopularLabelsInSpaceAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getMostPopularLabelsInSpaceAsync(string in0, string in1, int in2, object userState) {
            if ((this.getMostPopularLabelsInSpaceOperationCompleted == null)) {
                // The delegate is cached once per proxy instance, like each other operation's.
                this.getMostPopularLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetMostPopularLabelsInSpaceOperationCompleted);
            }
            this.InvokeAsync("getMostPopularLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.getMostPopularLabelsInSpaceOperationCompleted, userState);
        }
        
        private void OngetMostPopularLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getMostPopularLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Subscribers must check Error and Cancelled before reading the labels from the
                // args.
                this.getMostPopularLabelsInSpaceCompleted(this, new getMostPopularLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three strings in, a bool out.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addUserToGroupReturn")]
        public bool addUserToGroup(string in0, string in1, string in2) {
            // Because all three arguments are strings, a call that passes them in the wrong order
            // compiles and sends each value under the wrong element name.
            object[] results = this.Invoke("addUserToGroup", new object[] {
                        in0,
                        in1,
                        in2});
            // A reply without a value throws on unboxing instead of reading as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addUserToGroupAsync(string in0, string in1, string in2) {
            this.addUserToGroupAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addUserToGroupAsync(string in0, string in1, string in2, object userState) {
            if ((this.addUserToGroupOperationCompleted == null)) {
                this.addUserToGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUserToGroupOperationCompleted);
            }
            // Keeps the same three-value order as the synchronous addUserToGroup.
            this.InvokeAsync("addUserToGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.addUserToGroupOperationCompleted, userState);
        }
        
        private void OnaddUserToGroupOperationCompleted(object arg) {
            if ((this.addUserToGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addUserToGroupCompleted(this, new addUserToGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The byte array is marked base64Binary, so it travels as base64 text: every 3 bytes
        /// become 4 characters, and a 3,000-byte file becomes 4,000 characters in the body.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("installPluginReturn")]
        public bool installPlugin(string in0, string in1, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in2) {
            // The whole array is held in memory and sent in one blocking request; the call returns
            // only after the upload and the server's reply are both complete.
            object[] results = this.Invoke("installPlugin", new object[] {
                        in0,
                        in1,
                        in2});
            // As with the other bool operations, check the result, since false is not thrown.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void installPluginAsync(string in0, string in1, byte[] in2) {
            // The Async signature carries no base64 attribute, but encoding still follows the
            // synchronous installPlugin metadata, which InvokeAsync finds by name.
            this.installPluginAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void installPluginAsync(string in0, string in1, byte[] in2, object userState) {
            if ((this.installPluginOperationCompleted == null)) {
                this.installPluginOperationCompleted = new System.Threading.SendOrPostCallback(this.OninstallPluginOperationCompleted);
            }
            // The byte array is boxed into the array with the two strings; the caller should not
            // modify it while the request is running.
            this.InvokeAsync("installPlugin", new object[] {
                        in0,
                        in1,
                        in2}, this.installPluginOperationCompleted, userState);
        }
        
        private void OninstallPluginOperationCompleted(object arg) {
            if ((this.installPluginCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.installPluginCompleted(this, new installPluginCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings in; the reply element getSpaceGroupReturn is deserialized into a single
        /// RemoteSpaceGroup.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceGroupReturn")]
        public RemoteSpaceGroup getSpaceGroup(string in0, string in1) {
            object[] results = this.Invoke("getSpaceGroup", new object[] {
                        in0,
                        in1});
            // A reference cast, so a nil reply gives null rather than throwing.
            return ((RemoteSpaceGroup)(results[0]));
        }
        
        /// <remarks/>
        public void getSpaceGroupAsync(string in0, string in1) {
            this.getSpaceGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getSpaceGroupAsync(string in0, string in1, object userState) {
            if ((this.getSpaceGroupOperationCompleted == null)) {
                this.getSpaceGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceGroupOperationCompleted);
            }
            // Completion is reported through getSpaceGroupCompleted only.
            this.InvokeAsync("getSpaceGroup", new object[] {
                        in0,
                        in1}, this.getSpaceGroupOperationCompleted, userState);
        }
        
        private void OngetSpaceGroupOperationCompleted(object arg) {
            if ((this.getSpaceGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpaceGroupCompleted(this, new getSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three strings in, a bool out; the third string is sent as given, with no client-side
        /// validation.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setSpaceStatusReturn")]
        public bool setSpaceStatus(string in0, string in1, string in2) {
            object[] results = this.Invoke("setSpaceStatus", new object[] {
                        in0,
                        in1,
                        in2});
            // Returns the server's bool; only faults are thrown.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setSpaceStatusAsync(string in0, string in1, string in2) {
            this.setSpaceStatusAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void setSpaceStatusAsync(string in0, string in1, string in2, object userState) {
            if ((this.setSpaceStatusOperationCompleted == null)) {
                this.setSpaceStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetSpaceStatusOperationCompleted);
            }
            // The three-string order must match the synchronous setSpaceStatus.
            this.InvokeAsync("setSpaceStatus", new object[] {
                        in0,
                        in1,
                        in2}, this.setSpaceStatusOperationCompleted, userState);
        }
        
        private void OnsetSpaceStatusOperationCompleted(object arg) {
            if ((this.setSpaceStatusCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setSpaceStatusCompleted(this, new setSpaceStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three strings in; the reply element is deserialized into a string array.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPermissionsForUserReturn")]
        public string[] getPermissionsForUser(string in0, string in1, string in2) {
            object[] results = this.Invoke("getPermissionsForUser", new object[] {
                        in0,
                        in1,
                        in2});
            // A nil reply gives null and an empty one gives a zero-length array, so callers need
            // to handle both.
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void getPermissionsForUserAsync(string in0, string in1, string in2) {
            this.getPermissionsForUserAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void getPermissionsForUserAsync(string in0, string in1, string in2, object userState) {
            if ((this.getPermissionsForUserOperationCompleted == null)) {
                this.getPermissionsForUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPermissionsForUserOperationCompleted);
            }
            // The string array comes back only through getPermissionsForUserCompleted.
            this.InvokeAsync("getPermissionsForUser", new object[] {
                        in0,
                        in1,
                        in2}, this.getPermissionsForUserOperationCompleted, userState);
        }
        
        private void OngetPermissionsForUserOperationCompleted(object arg) {
            if ((this.getPermissionsForUserCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPermissionsForUserCompleted(this, new getPermissionsForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings in, a bool out, like removeSpace but under its own operation name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeSpaceGroupReturn")]
        public bool removeSpaceGroup(string in0, string in1) {
            object[] results = this.Invoke("removeSpaceGroup", new object[] {
                        in0,
                        in1});
            // False is a normal return and must be tested by the caller.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void removeSpaceGroupAsync(string in0, string in1) {
            this.removeSpaceGroupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void removeSpaceGroupAsync(string in0, string in1, object userState) {
            if ((this.removeSpaceGroupOperationCompleted == null)) {
                this.removeSpaceGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveSpaceGroupOperationCompleted);
            }
            this.InvokeAsync("removeSpaceGroup", new object[] {
                        in0,
                        in1}, this.removeSpaceGroupOperationCompleted, userState);
        }
        
        private void OnremoveSpaceGroupOperationCompleted(object arg) {
            if ((this.removeSpaceGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeSpaceGroupCompleted(this, new removeSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The only operation in this set with a single argument.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpaceGroupsReturn")]
        public RemoteSpaceGroup[] getSpaceGroups(string in0) {
            // Invoke always takes an array, so even one argument is wrapped in a one-element
            // array.
            object[] results = this.Invoke("getSpaceGroups", new object[] {
                        in0});
            // Cast to RemoteSpaceGroup[]; null or empty results are possible, as with the other
            // array replies.
            return ((RemoteSpaceGroup[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpaceGroupsAsync(string in0) {
            // Passes the single argument and null state.
            this.getSpaceGroupsAsync(in0, null);
        }
        
        /// <remarks/>
        public void getSpaceGroupsAsync(string in0, object userState) {
            if ((this.getSpaceGroupsOperationCompleted == null)) {
                this.getSpaceGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceGroupsOperationCompleted);
            }
            // A one-element argument array plus the cached callback and the caller's state.
            this.InvokeAsync("getSpaceGroups", new object[] {
                        in0}, this.getSpaceGroupsOperationCompleted, userState);
        }
        
        private void OngetSpaceGroupsOperationCompleted(object arg) {
            if ((this.getSpaceGroupsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getSpaceGroupsCompleted(this, new getSpaceGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The widest signature here: three strings and an int, sent as in0 through in3.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getRelatedLabelsInSpaceReturn")]
        public RemoteLabel[] getRelatedLabelsInSpace(string in0, string in1, string in2, int in3) {
            // The int must stay last in the array, matching its position as in3 in the signature.
            object[] results = this.Invoke("getRelatedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // Label array reply; handle null before iterating.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getRelatedLabelsInSpaceAsync(string in0, string in1, string in2, int in3) {
            this.getRelatedLabelsInSpaceAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void getRelatedLabelsInSpaceAsync(string in0, string in1, string in2, int in3, object userState) {
            if ((this.getRelatedLabelsInSpaceOperationCompleted == null)) {
                this.getRelatedLabelsInSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelatedLabelsInSpaceOperationCompleted);
            }
            // Four values in the same order as the synchronous call, followed by the callback and
            // the state.
            this.InvokeAsync("getRelatedLabelsInSpace", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getRelatedLabelsInSpaceOperationCompleted, userState);
        }
        
        private void OngetRelatedLabelsInSpaceOperationCompleted(object arg) {
            if ((this.getRelatedLabelsInSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getRelatedLabelsInSpaceCompleted(this, new getRelatedLabelsInSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings in; the reply is deserialized into a RemoteSpace array.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesContainingContentWithLabelReturn")]
        public RemoteSpace[] getSpacesContainingContentWithLabel(string in0, string in1) {
            object[] results = this.Invoke("getSpacesContainingContentWithLabel", new object[] {
                        in0,
                        in1});
            // A reference-array cast, so a nil reply yields null.
            return ((RemoteSpace[])(results[0]));
        }
        
        /// <remarks/>
        public void getSpacesContainingContentWithLabelAsync(string in0, string in1) {
            this.getSpacesContainingContentWithLabelAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getSpacesContainingContentWithLabelAsync(string in0, string in1, object userState) {
            if ((this.getSpacesContainingContentWithLabelOperationCompleted == null)) {
                this.getSpacesContainingContentWithLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesContainingContentWithLabelOperationCompleted);
            }
            // Started in the background; the outcome reaches only
            // getSpacesContainingContentWithLabelCompleted subscribers.
            this.InvokeAsync("getSpacesContainingContentWithLabel", new object[] {
                        in0,
                        in1}, this.getSpacesContainingContentWithLabelOperationCompleted, userState);
        }
        
        private void OngetSpacesContainingContentWithLabelOperationCompleted(object arg) {
            if ((this.getSpacesContainingContentWithLabelCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The last operation's handler: it wraps the space array, error, cancellation flag
                // and state in typed args, as every handler above does.
                this.getSpacesContainingContentWithLabelCompleted(this, new getSpacesContainingContentWithLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
