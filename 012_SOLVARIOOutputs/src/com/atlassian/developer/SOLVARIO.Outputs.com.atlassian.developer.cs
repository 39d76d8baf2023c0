/*
 * Exposes remote SOAP RPC operations as methods on a SoapHttpClientProtocol proxy, and each
 * operation appears in up to four forms: a blocking call, two async starters and a private
 * completion callback. The blocking form packs its arguments, in parameter order, into an object
 * array and passes it to Invoke under the operation name. Invoke serializes the array as its
 * attributes direct, sends it, and returns the response values as an object array; the first item
 * is cast to the return type. The async starters create a SendOrPostCallback on first use, keep it
 * in a field, and pass it with an optional userState to InvokeAsync. When the call ends, the base
 * class calls that callback, which wraps results, error, cancel flag and userState in an
 * operation-specific args object and raises the matching completion handler if one is attached.
 */
namespace SOLVARIO.Outputs.com.atlassian.developer {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Runs when an asynchronous hasUser call finishes, on the context the base class captured
        /// when the call began. If no handler is attached, the outcome is discarded, and that
        /// includes any error, so nothing reports the failure.
        /// </summary>
        private void OnhasUserOperationCompleted(object arg) {
            if ((this.hasUserCompleted != null)) {
                // InvokeAsync hands its completion callback an InvokeCompletedEventArgs, so this
                // cast matches what the base class supplies; calling this method by hand with any
                // other object would throw InvalidCastException.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed on unchanged. A handler
                // should check Error and Cancelled before it reads the result, because a failed or
                // cancelled call has no usable result value.
                this.hasUserCompleted(this, new hasUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// The empty first argument sends an empty SOAPAction header. RPC style wraps the arguments
        /// in an element named after the operation in RequestNamespace, and the reply wrapper is
        /// read from ResponseNamespace. The two strings differ, so editing either one changes what
        /// is sent or what reply is accepted. Invoke finds this method by the operation-name
        /// string, so that string must keep matching the C# method name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addProfilePictureReturn")]
        public bool addProfilePicture(string in0, string in1, string in2, string in3, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in4) {
            // The five arguments fill the array in declaration order. The SoapElement DataType on
            // in4 makes the serializer send the bytes as base64 text, so a 3,000-byte array
            // becomes 4,000 characters in the request body.
            object[] results = this.Invoke("addProfilePicture", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4});
            // A SOAP fault from the server comes out of Invoke as an exception before this line
            // runs. If the reply carried no value, unboxing null to bool here would throw
            // NullReferenceException.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addProfilePictureAsync(string in0, string in1, string in2, string in3, byte[] in4) {
            // Passes a null userState, so a caller cannot tell this call's completion apart from
            // other calls started the same way, and has no token to give CancelAsync.
            this.addProfilePictureAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <remarks/>
        public void addProfilePictureAsync(string in0, string in1, string in2, string in3, byte[] in4, object userState) {
            // The callback delegate is built on the first async call and kept in the field, so
            // later calls reuse one delegate instead of allocating a new one each time.
            if ((this.addProfilePictureOperationCompleted == null)) {
                this.addProfilePictureOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddProfilePictureOperationCompleted);
            }
            // InvokeAsync returns at once, and the result arrives only through the callback.
            // Because of that, the argument array is built here in the same order as in the
            // blocking form, and a mismatch would send values to the wrong parameter slots.
            this.InvokeAsync("addProfilePicture", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.addProfilePictureOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion path for addProfilePicture. Apart from the handler and args types it names,
        /// it matches every other On…OperationCompleted method in this class.
        /// </summary>
        private void OnaddProfilePictureOperationCompleted(object arg) {
            if ((this.addProfilePictureCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The boolean outcome travels inside Results. Building the operation-specific args
                // object here is what gives handlers a typed view of that array.
                this.addProfilePictureCompleted(this, new addProfilePictureCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same RPC setup as the other operations, with only the operation name and the return
        /// element name changing. The return element name must match the element the server puts
        /// around the returned array, or the array cannot be read.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renameUsersReturn")]
        public string[] renameUsers(string in0, Map in1) {
            // in1 is a Map instance, and the serializer writes it out by the SOAP mapping of that
            // type, not as a plain string.
            object[] results = this.Invoke("renameUsers", new object[] {
                        in0,
                        in1});
            // A cast of a null reference to string[] yields null rather than throwing, unlike the
            // bool operations. Callers should therefore handle both a null and an empty array.
            return ((string[])(results[0]));
        }
        
        /// <remarks/>
        public void renameUsersAsync(string in0, Map in1) {
            // Shorthand that forwards with a null userState and adds no other behaviour.
            this.renameUsersAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void renameUsersAsync(string in0, Map in1, object userState) {
            // First-use creation of the cached callback. The check has no lock, so two threads
            // starting their first call together may each build a delegate; both point at the same
            // handler method.
            if ((this.renameUsersOperationCompleted == null)) {
                this.renameUsersOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenameUsersOperationCompleted);
            }
            // Passes the cached callback and the caller's userState. The base class keeps
            // userState with the pending call and returns it in the completion args, so a caller
            // running several renames at once can match each reply to its request.
            this.InvokeAsync("renameUsers", new object[] {
                        in0,
                        in1}, this.renameUsersOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises renameUsersCompleted with the string array wrapped in its own args type. Without
        /// a subscriber, a server fault from this call goes unseen.
        /// </summary>
        private void OnrenameUsersOperationCompleted(object arg) {
            if ((this.renameUsersCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The sender passed to the handler is this proxy instance, so one handler attached
                // to several proxies can tell them apart by sender.
                this.renameUsersCompleted(this, new renameUsersCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Uses the same empty SOAPAction and the same namespace pair as every operation in this
        /// class.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryByDayAndTitleReturn")]
        public RemoteBlogEntry getBlogEntryByDayAndTitle(string in0, string in1, int in2, string in3) {
            // Arguments are sent in the order string, string, int, string. The int in2 is written
            // as an integer element, and the serializer does no range or format checks on any
            // value before sending.
            object[] results = this.Invoke("getBlogEntryByDayAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3});
            // The returned RemoteBlogEntry is a new object built by deserializing the reply.
            // Changing it affects nothing on the server until it is sent back through a store
            // call.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        /// <remarks/>
        public void getBlogEntryByDayAndTitleAsync(string in0, string in1, int in2, string in3) {
            // Forwards with no user state.
            this.getBlogEntryByDayAndTitleAsync(in0, in1, in2, in3, null);
        }
        
        /// <remarks/>
        public void getBlogEntryByDayAndTitleAsync(string in0, string in1, int in2, string in3, object userState) {
            // Lazily creates the shared completion delegate for this operation, kept separate from
            // the delegates of every other operation.
            if ((this.getBlogEntryByDayAndTitleOperationCompleted == null)) {
                this.getBlogEntryByDayAndTitleOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryByDayAndTitleOperationCompleted);
            }
            // Starts the request without blocking. Any exception from the network or a SOAP fault
            // arrives later in the Error property of the completion args, not thrown here.
            this.InvokeAsync("getBlogEntryByDayAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.getBlogEntryByDayAndTitleOperationCompleted, userState);
        }
        
        /// <summary>
        /// Hands the deserialized blog entry to getBlogEntryByDayAndTitleCompleted subscribers
        /// through their typed args.
        /// </summary>
        private void OngetBlogEntryByDayAndTitleOperationCompleted(object arg) {
            if ((this.getBlogEntryByDayAndTitleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // UserState is returned to the handler exactly as the caller passed it to the
                // async starter.
                this.getBlogEntryByDayAndTitleCompleted(this, new getBlogEntryByDayAndTitleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Six-argument RPC operation, and the reply value is read from the
        /// getBlogEntryByDateAndTitleReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryByDateAndTitleReturn")]
        public RemoteBlogEntry getBlogEntryByDateAndTitle(string in0, string in1, int in2, int in3, int in4, string in5) {
            // in2, in3 and in4 are all int, so swapping two of them at a call site still compiles
            // and quietly sends values to the wrong positions. For example, passing 5, 2024, 1
            // where 2024, 5, 1 was meant still compiles and sends the values in the order given.
            object[] results = this.Invoke("getBlogEntryByDateAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5});
            // A null reply leaves the cast result null, so callers should check before using the
            // entry.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        /// <remarks/>
        public void getBlogEntryByDateAndTitleAsync(string in0, string in1, int in2, int in3, int in4, string in5) {
            // Forwards with a null userState.
            this.getBlogEntryByDateAndTitleAsync(in0, in1, in2, in3, in4, in5, null);
        }
        
        /// <remarks/>
        public void getBlogEntryByDateAndTitleAsync(string in0, string in1, int in2, int in3, int in4, string in5, object userState) {
            // Creates the cached callback for this operation on first use.
            if ((this.getBlogEntryByDateAndTitleOperationCompleted == null)) {
                this.getBlogEntryByDateAndTitleOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryByDateAndTitleOperationCompleted);
            }
            // Queues the request, with the same argument order as the blocking form, for the base
            // class to send.
            this.InvokeAsync("getBlogEntryByDateAndTitle", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4,
                        in5}, this.getBlogEntryByDateAndTitleOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback. It follows the same dispatch pattern as the other callbacks, with
        /// the args type specific to this operation.
        /// </summary>
        private void OngetBlogEntryByDateAndTitleOperationCompleted(object arg) {
            if ((this.getBlogEntryByDateAndTitleCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The handler receives the error, if any, in place of the entry and should check
                // it first.
                this.getBlogEntryByDateAndTitleCompleted(this, new getBlogEntryByDateAndTitleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Lookup keyed by a 64-bit value in place of title text.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntryReturn")]
        public RemoteBlogEntry getBlogEntry(string in0, long in1) {
            // in1 is boxed as long and written as a 64-bit integer element. Narrowing it to int
            // anywhere before this call would lose any value above 2,147,483,647.
            object[] results = this.Invoke("getBlogEntry", new object[] {
                        in0,
                        in1});
            // The reply is cast to RemoteBlogEntry. A reply of another type would make this cast
            // throw InvalidCastException.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        /// <remarks/>
        public void getBlogEntryAsync(string in0, long in1) {
            // Shorthand with a null userState.
            this.getBlogEntryAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getBlogEntryAsync(string in0, long in1, object userState) {
            // Delegate cache for getBlogEntry completions, filled on the first asynchronous
            // request.
            if ((this.getBlogEntryOperationCompleted == null)) {
                this.getBlogEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntryOperationCompleted);
            }
            // Sends the two arguments in parameter order, with the long boxed inside the object
            // array.
            this.InvokeAsync("getBlogEntry", new object[] {
                        in0,
                        in1}, this.getBlogEntryOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getBlogEntryCompleted if a subscriber is attached; otherwise the result is
        /// dropped.
        /// </summary>
        private void OngetBlogEntryOperationCompleted(object arg) {
            if ((this.getBlogEntryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the four completion values through to the typed args without looking at
                // them.
                this.getBlogEntryCompleted(this, new getBlogEntryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns summaries as an array, with the element name getBlogEntriesReturn expected in
        /// the reply.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getBlogEntriesReturn")]
        public RemoteBlogEntrySummary[] getBlogEntries(string in0, string in1) {
            // Two string arguments, so their order at the call site is the only thing that
            // separates them.
            object[] results = this.Invoke("getBlogEntries", new object[] {
                        in0,
                        in1});
            // A null reply gives a null array here, and callers iterating over it should guard for
            // that.
            return ((RemoteBlogEntrySummary[])(results[0]));
        }
        
        /// <remarks/>
        public void getBlogEntriesAsync(string in0, string in1) {
            // Forwards with no state object.
            this.getBlogEntriesAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getBlogEntriesAsync(string in0, string in1, object userState) {
            // Builds the getBlogEntries callback once and reuses it.
            if ((this.getBlogEntriesOperationCompleted == null)) {
                this.getBlogEntriesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetBlogEntriesOperationCompleted);
            }
            // Asynchronous request with the caller's userState carried through to the completion
            // args.
            this.InvokeAsync("getBlogEntries", new object[] {
                        in0,
                        in1}, this.getBlogEntriesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the summary array to getBlogEntriesCompleted subscribers.
        /// </summary>
        private void OngetBlogEntriesOperationCompleted(object arg) {
            if ((this.getBlogEntriesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // A cancelled call still reaches the handler, with Cancelled set to true, so a
                // handler cannot assume the results are present.
                this.getBlogEntriesCompleted(this, new getBlogEntriesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a complex object and receives one back, both described by the RemoteBlogEntry
        /// serialization mapping.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("storeBlogEntryReturn")]
        public RemoteBlogEntry storeBlogEntry(string in0, RemoteBlogEntry in1) {
            // in1 is serialized field by field into the request. Later changes to that object have
            // no effect on a request that has already been sent.
            object[] results = this.Invoke("storeBlogEntry", new object[] {
                        in0,
                        in1});
            // Returns the entry as the server reports it after storing, as a separate instance
            // from in1. Callers that need values the server fills in should read them from this
            // return value.
            return ((RemoteBlogEntry)(results[0]));
        }
        
        /// <remarks/>
        public void storeBlogEntryAsync(string in0, RemoteBlogEntry in1) {
            // Forwards with a null userState.
            this.storeBlogEntryAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void storeBlogEntryAsync(string in0, RemoteBlogEntry in1, object userState) {
            // Lazily caches the storeBlogEntry completion delegate.
            if ((this.storeBlogEntryOperationCompleted == null)) {
                this.storeBlogEntryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstoreBlogEntryOperationCompleted);
            }
            // Serializes the entry and sends it asynchronously; any fault shows up later in the
            // completion args.
            this.InvokeAsync("storeBlogEntry", new object[] {
                        in0,
                        in1}, this.storeBlogEntryOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for storeBlogEntry, routed through storeBlogEntryCompletedEventArgs.
        /// </summary>
        private void OnstoreBlogEntryOperationCompleted(object arg) {
            if ((this.storeBlogEntryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the stored-entry result for the handler together with the error and cancel
                // state.
                this.storeBlogEntryCompleted(this, new storeBlogEntryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Has the same parameter shape, string and bool, as performBackup below, so only the
        /// operation name decides which remote call runs.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSiteReturn")]
        public string exportSite(string in0, bool in1) {
            // The bool in1 is sent as a boolean element, and the string reply is read back from
            // exportSiteReturn.
            object[] results = this.Invoke("exportSite", new object[] {
                        in0,
                        in1});
            // The string reply is returned as is, and may be null if the reply carries no value.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void exportSiteAsync(string in0, bool in1) {
            // Shorthand with no user state.
            this.exportSiteAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void exportSiteAsync(string in0, bool in1, object userState) {
            // Creates the exportSite callback on first asynchronous use.
            if ((this.exportSiteOperationCompleted == null)) {
                this.exportSiteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSiteOperationCompleted);
            }
            // Nonblocking form of exportSite, with arguments in the same order as the blocking
            // form.
            this.InvokeAsync("exportSite", new object[] {
                        in0,
                        in1}, this.exportSiteOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises exportSiteCompleted with the returned string wrapped in the typed args.
        /// </summary>
        private void OnexportSiteOperationCompleted(object arg) {
            if ((this.exportSiteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Error, Cancelled and UserState are copied through unchanged.
                this.exportSiteCompleted(this, new exportSiteCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Uses the same RPC attribute set as the other operations; the reply value is read from
        /// performBackupReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("performBackupReturn")]
        public string performBackup(string in0, bool in1) {
            // Packs the two arguments in order and blocks until the reply or a fault arrives.
            // Blocking calls are bounded by the Timeout property that the base class provides.
            object[] results = this.Invoke("performBackup", new object[] {
                        in0,
                        in1});
            // Casts the first result value to string.
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void performBackupAsync(string in0, bool in1) {
            // Forwards with a null userState.
            this.performBackupAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void performBackupAsync(string in0, bool in1, object userState) {
            // Per-operation cached callback, created once.
            if ((this.performBackupOperationCompleted == null)) {
                this.performBackupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnperformBackupOperationCompleted);
            }
            // Starts performBackup without blocking the calling thread.
            this.InvokeAsync("performBackup", new object[] {
                        in0,
                        in1}, this.performBackupOperationCompleted, userState);
        }
        
        /// <summary>
        /// Dispatches performBackup results to subscribers if any are attached.
        /// </summary>
        private void OnperformBackupOperationCompleted(object arg) {
            if ((this.performBackupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds performBackupCompletedEventArgs from the raw completion values.
                this.performBackupCompleted(this, new performBackupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Single-argument operation that returns a bool.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("flushIndexQueueReturn")]
        public bool flushIndexQueue(string in0) {
            // The argument array has exactly one item, in0.
            object[] results = this.Invoke("flushIndexQueue", new object[] {
                        in0});
            // Unboxing to bool throws if the reply value is missing, so an empty reply surfaces as
            // an exception, not as false.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void flushIndexQueueAsync(string in0) {
            // Forwards with a null userState.
            this.flushIndexQueueAsync(in0, null);
        }
        
        /// <remarks/>
        public void flushIndexQueueAsync(string in0, object userState) {
            // Lazily creates the flushIndexQueue completion delegate.
            if ((this.flushIndexQueueOperationCompleted == null)) {
                this.flushIndexQueueOperationCompleted = new System.Threading.SendOrPostCallback(this.OnflushIndexQueueOperationCompleted);
            }
            // Asynchronous one-argument request.
            this.InvokeAsync("flushIndexQueue", new object[] {
                        in0}, this.flushIndexQueueOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises flushIndexQueueCompleted when a subscriber is attached.
        /// </summary>
        private void OnflushIndexQueueOperationCompleted(object arg) {
            if ((this.flushIndexQueueCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the boolean result along inside the typed args.
                this.flushIndexQueueCompleted(this, new flushIndexQueueCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes and returns the same types as flushIndexQueue, so the operation-name string alone
        /// decides which of the two the server runs.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("clearIndexQueueReturn")]
        public bool clearIndexQueue(string in0) {
            // One-item argument array sent under the clearIndexQueue name.
            object[] results = this.Invoke("clearIndexQueue", new object[] {
                        in0});
            // Unboxes the reply to bool, which throws on a null value.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void clearIndexQueueAsync(string in0) {
            // Shorthand with no user state.
            this.clearIndexQueueAsync(in0, null);
        }
        
        /// <remarks/>
        public void clearIndexQueueAsync(string in0, object userState) {
            // Caches the clearIndexQueue callback on first use.
            if ((this.clearIndexQueueOperationCompleted == null)) {
                this.clearIndexQueueOperationCompleted = new System.Threading.SendOrPostCallback(this.OnclearIndexQueueOperationCompleted);
            }
            // Sends the request asynchronously together with the caller's state.
            this.InvokeAsync("clearIndexQueue", new object[] {
                        in0}, this.clearIndexQueueOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion dispatch for clearIndexQueue.
        /// </summary>
        private void OnclearIndexQueueOperationCompleted(object arg) {
            if ((this.clearIndexQueueCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the results for clearIndexQueueCompleted handlers.
                this.clearIndexQueueCompleted(this, new clearIndexQueueCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns an array of RemoteNodeStatus, read from getClusterNodeStatusesReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getClusterNodeStatusesReturn")]
        public RemoteNodeStatus[] getClusterNodeStatuses(string in0) {
            // Sends in0 as the only argument.
            object[] results = this.Invoke("getClusterNodeStatuses", new object[] {
                        in0});
            // The array cast lets a null reply through as null rather than throwing.
            return ((RemoteNodeStatus[])(results[0]));
        }
        
        /// <remarks/>
        public void getClusterNodeStatusesAsync(string in0) {
            // Forwards with a null userState.
            this.getClusterNodeStatusesAsync(in0, null);
        }
        
        /// <remarks/>
        public void getClusterNodeStatusesAsync(string in0, object userState) {
            // Builds the status-query callback once.
            if ((this.getClusterNodeStatusesOperationCompleted == null)) {
                this.getClusterNodeStatusesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetClusterNodeStatusesOperationCompleted);
            }
            // Asynchronous status query.
            this.InvokeAsync("getClusterNodeStatuses", new object[] {
                        in0}, this.getClusterNodeStatusesOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the node-status array to subscribers.
        /// </summary>
        private void OngetClusterNodeStatusesOperationCompleted(object arg) {
            if ((this.getClusterNodeStatusesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the completion values into getClusterNodeStatusesCompletedEventArgs.
                this.getClusterNodeStatusesCompleted(this, new getClusterNodeStatusesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The byte array parameter is marked base64Binary, so its contents travel as base64 text
        /// inside the SOAP body.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("importSpaceReturn")]
        public bool importSpace(string in0, [System.Xml.Serialization.SoapElementAttribute(DataType="base64Binary")] byte[] in1) {
            // The whole byte array is encoded into the request in memory, and the encoded text is
            // about a third larger. For example, 30 MB of input becomes about 40 MB of text.
            object[] results = this.Invoke("importSpace", new object[] {
                        in0,
                        in1});
            // Unboxes the success flag, which throws if the reply has no value.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void importSpaceAsync(string in0, byte[] in1) {
            // Forwards with no user state. Unlike the blocking form, this overload carries no
            // base64Binary attribute on its parameter, but it passes the same operation name.
            this.importSpaceAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void importSpaceAsync(string in0, byte[] in1, object userState) {
            // Caches the importSpace completion delegate.
            if ((this.importSpaceOperationCompleted == null)) {
                this.importSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnimportSpaceOperationCompleted);
            }
            // Sends the encoded bytes asynchronously; the array is read when the request is
            // written.
            this.InvokeAsync("importSpace", new object[] {
                        in0,
                        in1}, this.importSpaceOperationCompleted, userState);
        }
        
        /// <summary>
        /// Dispatches the importSpace outcome if a handler is attached.
        /// </summary>
        private void OnimportSpaceOperationCompleted(object arg) {
            if ((this.importSpaceCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the boolean outcome together with the error and cancel state.
                this.importSpaceCompleted(this, new importSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a string and a bool and returns a bool.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setEnableAnonymousAccessReturn")]
        public bool setEnableAnonymousAccess(string in0, bool in1) {
            // Packs the two arguments in order and calls synchronously.
            object[] results = this.Invoke("setEnableAnonymousAccess", new object[] {
                        in0,
                        in1});
            // Unboxes the reply to bool.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void setEnableAnonymousAccessAsync(string in0, bool in1) {
            // Forwards with a null userState.
            this.setEnableAnonymousAccessAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void setEnableAnonymousAccessAsync(string in0, bool in1, object userState) {
            // Lazily builds the setEnableAnonymousAccess callback.
            if ((this.setEnableAnonymousAccessOperationCompleted == null)) {
                this.setEnableAnonymousAccessOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetEnableAnonymousAccessOperationCompleted);
            }
            // Starts the setting change without blocking.
            this.InvokeAsync("setEnableAnonymousAccess", new object[] {
                        in0,
                        in1}, this.setEnableAnonymousAccessOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises setEnableAnonymousAccessCompleted for any attached handler.
        /// </summary>
        private void OnsetEnableAnonymousAccessOperationCompleted(object arg) {
            if ((this.setEnableAnonymousAccessCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Passes the results and the error state on to the typed args.
                this.setEnableAnonymousAccessCompleted(this, new setEnableAnonymousAccessCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// A 64-bit key selects whose labels are returned, and the reply is read as RemoteLabel
        /// objects.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelsByIdReturn")]
        public RemoteLabel[] getLabelsById(string in0, long in1) {
            // Boxes the long in1 next to the string argument.
            object[] results = this.Invoke("getLabelsById", new object[] {
                        in0,
                        in1});
            // A null reply casts to a null array, not an exception.
            return ((RemoteLabel[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelsByIdAsync(string in0, long in1) {
            // Shorthand with no user state.
            this.getLabelsByIdAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelsByIdAsync(string in0, long in1, object userState) {
            // Caches the getLabelsById callback.
            if ((this.getLabelsByIdOperationCompleted == null)) {
                this.getLabelsByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelsByIdOperationCompleted);
            }
            // Asynchronous label lookup.
            this.InvokeAsync("getLabelsById", new object[] {
                        in0,
                        in1}, this.getLabelsByIdOperationCompleted, userState);
        }
        
        /// <summary>
        /// Dispatches the label array to subscribers.
        /// </summary>
        private void OngetLabelsByIdOperationCompleted(object arg) {
            if ((this.getLabelsByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds getLabelsByIdCompletedEventArgs from the completion values.
                this.getLabelsByIdCompleted(this, new getLabelsByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// One of three label-content lookups that differ only in the type of key: long here, then
        /// string, then RemoteLabel. Each has its own operation name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByIdReturn")]
        public RemoteSearchResult[] getLabelContentById(string in0, long in1) {
            // Sends the long key as the second argument.
            object[] results = this.Invoke("getLabelContentById", new object[] {
                        in0,
                        in1});
            // Returns RemoteSearchResult objects, which may be null or empty.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelContentByIdAsync(string in0, long in1) {
            // Forwards with a null userState.
            this.getLabelContentByIdAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelContentByIdAsync(string in0, long in1, object userState) {
            // Lazily creates this lookup's completion delegate.
            if ((this.getLabelContentByIdOperationCompleted == null)) {
                this.getLabelContentByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByIdOperationCompleted);
            }
            // Asynchronous lookup by numeric key.
            this.InvokeAsync("getLabelContentById", new object[] {
                        in0,
                        in1}, this.getLabelContentByIdOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getLabelContentByIdCompleted when a handler is attached.
        /// </summary>
        private void OngetLabelContentByIdOperationCompleted(object arg) {
            if ((this.getLabelContentByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the search results for the handler.
                this.getLabelContentByIdCompleted(this, new getLabelContentByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The same lookup with a string key, so both arguments are strings and their order
        /// matters.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByNameReturn")]
        public RemoteSearchResult[] getLabelContentByName(string in0, string in1) {
            // Packs the two strings in parameter order.
            object[] results = this.Invoke("getLabelContentByName", new object[] {
                        in0,
                        in1});
            // Casts the reply to a search-result array.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelContentByNameAsync(string in0, string in1) {
            // Shorthand with no user state.
            this.getLabelContentByNameAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelContentByNameAsync(string in0, string in1, object userState) {
            // Caches the callback for the lookup by name.
            if ((this.getLabelContentByNameOperationCompleted == null)) {
                this.getLabelContentByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByNameOperationCompleted);
            }
            // Sends the lookup by name asynchronously.
            this.InvokeAsync("getLabelContentByName", new object[] {
                        in0,
                        in1}, this.getLabelContentByNameOperationCompleted, userState);
        }
        
        /// <summary>
        /// Delivers the results of the lookup by name.
        /// </summary>
        private void OngetLabelContentByNameOperationCompleted(object arg) {
            if ((this.getLabelContentByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Copies the completion values into the typed args.
                this.getLabelContentByNameCompleted(this, new getLabelContentByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The same lookup with a RemoteLabel object as the key, serialized by that type's mapping.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelContentByObjectReturn")]
        public RemoteSearchResult[] getLabelContentByObject(string in0, RemoteLabel in1) {
            // in1 is serialized in full; only its state at call time is sent.
            object[] results = this.Invoke("getLabelContentByObject", new object[] {
                        in0,
                        in1});
            // Returns the matching search results, or null if the reply is empty.
            return ((RemoteSearchResult[])(results[0]));
        }
        
        /// <remarks/>
        public void getLabelContentByObjectAsync(string in0, RemoteLabel in1) {
            // Forwards with a null userState.
            this.getLabelContentByObjectAsync(in0, in1, null);
        }
        
        /// <remarks/>
        public void getLabelContentByObjectAsync(string in0, RemoteLabel in1, object userState) {
            // Lazily builds the callback for the lookup by object.
            if ((this.getLabelContentByObjectOperationCompleted == null)) {
                this.getLabelContentByObjectOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelContentByObjectOperationCompleted);
            }
            // Asynchronous form of the lookup by object.
            this.InvokeAsync("getLabelContentByObject", new object[] {
                        in0,
                        in1}, this.getLabelContentByObjectOperationCompleted, userState);
        }
        
        /// <summary>
        /// Dispatches the results of the lookup by object to subscribers.
        /// </summary>
        private void OngetLabelContentByObjectOperationCompleted(object arg) {
            if ((this.getLabelContentByObjectCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the results for getLabelContentByObjectCompleted handlers.
                this.getLabelContentByObjectCompleted(this, new getLabelContentByObjectCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Adds a label given as a string to a target given as a long, and returns a success flag.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByNameReturn")]
        public bool addLabelByName(string in0, string in1, long in2) {
            // Argument order is string, string, long, and each is sent exactly as passed.
            object[] results = this.Invoke("addLabelByName", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the flag, which throws on a missing value.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addLabelByNameAsync(string in0, string in1, long in2) {
            // Shorthand with no user state.
            this.addLabelByNameAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addLabelByNameAsync(string in0, string in1, long in2, object userState) {
            // Caches the addLabelByName callback.
            if ((this.addLabelByNameOperationCompleted == null)) {
                this.addLabelByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddLabelByNameOperationCompleted);
            }
            // Asynchronous form that sends three arguments in order.
            this.InvokeAsync("addLabelByName", new object[] {
                        in0,
                        in1,
                        in2}, this.addLabelByNameOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises addLabelByNameCompleted if subscribed.
        /// </summary>
        private void OnaddLabelByNameOperationCompleted(object arg) {
            if ((this.addLabelByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Wraps the boolean outcome for the handler.
                this.addLabelByNameCompleted(this, new addLabelByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Like addLabelByName but with a long in place of the label string, so in1 and in2 are
        /// both long.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addLabelByIdReturn")]
        public bool addLabelById(string in0, long in1, long in2) {
            // Because in1 and in2 share the type long, swapping them at a call site still compiles
            // and sends each value in the other's slot.
            object[] results = this.Invoke("addLabelById", new object[] {
                        in0,
                        in1,
                        in2});
            // Unboxes the success flag from the reply.
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void addLabelByIdAsync(string in0, long in1, long in2) {
            // Forwards with a null userState.
            this.addLabelByIdAsync(in0, in1, in2, null);
        }
        
        /// <remarks/>
        public void addLabelByIdAsync(string in0, long in1, long in2, object userState) {
            // Lazily creates the addLabelById completion delegate.
            if ((this.addLabelByIdOperationCompleted == null)) {
                this.addLabelByIdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddLabelByIdOperationCompleted);
            }
            // Starts the three-argument request without blocking.
            this.InvokeAsync("addLabelById", new object[] {
                        in0,
                        in1,
                        in2}, this.addLabelByIdOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion callback for addLabelById; it discards the outcome when no handler is
        /// attached.
        /// </summary>
        private void OnaddLabelByIdOperationCompleted(object arg) {
            if ((this.addLabelByIdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Builds addLabelByIdCompletedEventArgs and raises the event with this proxy as
                // sender.
                this.addLabelByIdCompleted(this, new addLabelByIdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
