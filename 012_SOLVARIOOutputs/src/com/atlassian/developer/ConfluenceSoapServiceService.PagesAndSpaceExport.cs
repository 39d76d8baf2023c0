/*
 * Client-side proxy methods, one part of a partial class derived from SoapHttpClientProtocol, that
 * call remote SOAP RPC operations whose names concern spaces, labels, pages, groups, rendering,
 * export and feature checks. Each operation has a blocking method that packs its arguments, in
 * parameter order, into an object array, passes them to Invoke under the operation's message name,
 * and casts element zero of the returned array to the declared type. Each operation also has two
 * Async methods. The short one forwards a null user state to the long one, which creates a
 * SendOrPostCallback on first use, stores it in a per-operation field and hands it to InvokeAsync.
 * When that call finishes, the matching private On...Completed method wraps the library's
 * InvokeCompletedEventArgs in the operation's own completed-args type and raises the per-operation
 * event, if a handler is attached. Overloads that share a C# name carry distinct MessageName
 * values, because Invoke finds operations by string.
 */
namespace SOLVARIO.Outputs.com.atlassian.developer
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <summary>
        /// Blocking call. Invoke serializes in0 and in1 as RPC parameters in the request namespace,
        /// sends the request and waits for the reply. It reads the return value from the element
        /// named by the SoapElement attribute below, resolved against the response namespace, which
        /// differs from the request namespace. A SOAP fault returned by the server comes out of
        /// Invoke as an exception, not as a return value.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getSpacesWithLabelReturn")]
        public RemoteSpace[] getSpacesWithLabel(string in0, string in1)
        {
            // Invoke returns an array holding the return value followed by any ref or out values.
            // This method has neither, so only index zero is read, and it is cast to
            // RemoteSpace[].
            return ((RemoteSpace[])(this.Invoke("getSpacesWithLabel", new object[] {
                        in0,
                        in1})[0]));
        }
        
        /// <summary>
        /// Forwards a null user state. That state comes back unchanged as UserState in the
        /// completed event, so a caller with several calls in flight cannot tell their completions
        /// apart through this overload.
        /// </summary>
        public void getSpacesWithLabelAsync(string in0, string in1)
        {
            this.getSpacesWithLabelAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Starts the call without blocking the caller. InvokeAsync records the synchronization
        /// context current at this moment and later posts the completion callback through it, so in
        /// a UI application the handler runs on the thread that started the call.
        /// </summary>
        public void getSpacesWithLabelAsync(string in0, string in1, object userState)
        {
            // Delegate fields start out null. Creating the delegate here, on first use, means
            // later calls reuse the same instance instead of allocating a new one each time.
            if ((this.getSpacesWithLabelOperationCompleted == null))
            {
                this.getSpacesWithLabelOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesWithLabelOperationCompleted);
            }
            this.InvokeAsync("getSpacesWithLabel", new object[] {
                        in0,
                        in1}, this.getSpacesWithLabelOperationCompleted, userState);
        }
        
        /// <summary>
        /// Runs once per finished asynchronous call, whether it succeeded, failed or was cancelled.
        /// The base class builds arg as an InvokeCompletedEventArgs. If no handler is attached, the
        /// outcome is discarded, and that includes any Error, which is then never seen.
        /// </summary>
        private void OngetSpacesWithLabelOperationCompleted(object arg)
        {
            if ((this.getSpacesWithLabelCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results, Error, Cancelled and UserState are passed on unchanged. The
                // operation-specific args type is what lets a getSpacesWithLabel handler be told
                // apart from the handlers of the other operations.
                this.getSpacesWithLabelCompleted(this, new getSpacesWithLabelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Five string parameters. Invoke maps the array elements to the request's parameter
        /// elements by position, so the array must list in0 through in4 in exactly this order. Two
        /// swapped strings would still compile and send.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLabelsByDetailReturn")]
        public RemoteLabel[] getLabelsByDetail(string in0, string in1, string in2, string in3, string in4)
        {
            // The cast to RemoteLabel[] succeeds only when the deserialized value is that array
            // type or null. A null result passes straight through to the caller.
            return ((RemoteLabel[])(this.Invoke("getLabelsByDetail", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4})[0]));
        }
        
        public void getLabelsByDetailAsync(string in0, string in1, string in2, string in3, string in4)
        {
            this.getLabelsByDetailAsync(in0, in1, in2, in3, in4, null);
        }
        
        /// <summary>
        /// Same lazy-callback pattern as the other starters. The five values are packed in the same
        /// order as in the blocking call, so both paths send identical requests for identical
        /// arguments.
        /// </summary>
        public void getLabelsByDetailAsync(string in0, string in1, string in2, string in3, string in4, object userState)
        {
            if ((this.getLabelsByDetailOperationCompleted == null))
            {
                this.getLabelsByDetailOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetLabelsByDetailOperationCompleted);
            }
            this.InvokeAsync("getLabelsByDetail", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.getLabelsByDetailOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getLabelsByDetailCompleted, the event for this operation only. A handler attached
        /// to another operation's event never receives this result.
        /// </summary>
        private void OngetLabelsByDetailOperationCompleted(object arg)
        {
            if ((this.getLabelsByDetailCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getLabelsByDetailCompleted(this, new getLabelsByDetailCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Mixed parameter types: in1 is a long and is boxed into the object array. The serializer
        /// writes it with its 64-bit type taken from the method signature, not from the boxed
        /// value.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("movePageToTopLevelReturn")]
        public bool movePageToTopLevel(string in0, long in1, string in2)
        {
            // Element zero is unboxed to bool. If the response carried no value there, the element
            // would be null and the unboxing cast would throw instead of yielding false.
            return ((bool)(this.Invoke("movePageToTopLevel", new object[] {
                        in0,
                        in1,
                        in2})[0]));
        }
        
        public void movePageToTopLevelAsync(string in0, long in1, string in2)
        {
            this.movePageToTopLevelAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// The long is boxed here exactly as in the blocking call. userState rides along untouched
        /// so the completion handler can match the result to this request.
        /// </summary>
        public void movePageToTopLevelAsync(string in0, long in1, string in2, object userState)
        {
            if ((this.movePageToTopLevelOperationCompleted == null))
            {
                this.movePageToTopLevelOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmovePageToTopLevelOperationCompleted);
            }
            this.InvokeAsync("movePageToTopLevel", new object[] {
                        in0,
                        in1,
                        in2}, this.movePageToTopLevelOperationCompleted, userState);
        }
        
        /// <summary>
        /// This method is reached through the callback stored in
        /// movePageToTopLevelOperationCompleted. It fires even after a failure, so handlers must
        /// check Error before reading a result.
        /// </summary>
        private void OnmovePageToTopLevelOperationCompleted(object arg)
        {
            if ((this.movePageToTopLevelCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.movePageToTopLevelCompleted(this, new movePageToTopLevelCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// First of two renderContent overloads. This one has four parameters and is registered
        /// under its plain name, which is the string passed to Invoke below.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renderContentReturn")]
        public string renderContent(string in0, string in1, long in2, string in3)
        {
            // The return element is read as a string. A null string from the service reaches the
            // caller as null without error.
            return ((string)(this.Invoke("renderContent", new object[] {
                        in0,
                        in1,
                        in2,
                        in3})[0]));
        }
        
        /// <summary>
        /// The async pair for the four-argument form keeps the plain name and its own callback
        /// field and event.
        /// </summary>
        public void renderContentAsync(string in0, string in1, long in2, string in3)
        {
            this.renderContentAsync(in0, in1, in2, in3, null);
        }
        
        public void renderContentAsync(string in0, string in1, long in2, string in3, object userState)
        {
            if ((this.renderContentOperationCompleted == null))
            {
                this.renderContentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenderContentOperationCompleted);
            }
            this.InvokeAsync("renderContent", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.renderContentOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion for the four-argument renderContent only. The Map overload raises a separate
        /// event through a separate callback.
        /// </summary>
        private void OnrenderContentOperationCompleted(object arg)
        {
            if ((this.renderContentCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.renderContentCompleted(this, new renderContentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Overload of renderContent with an extra Map argument. C# allows the shared name, but
        /// Invoke resolves methods by string, so WebMethod gives this one the message name
        /// renderContent1 and the call below must pass that same string. The return element name
        /// stays renderContentReturn, shared with the other overload.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="renderContent1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("renderContentReturn")]
        public string renderContent(string in0, string in1, long in2, string in3, Map in4)
        {
            // The string must equal the MessageName above. Passing renderContent here would select
            // the four-argument mapping instead of this one.
            return ((string)(this.Invoke("renderContent1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4})[0]));
        }
        
        /// <summary>
        /// The async methods take the 1 suffix rather than overloading renderContentAsync. That
        /// keeps their own callback field and completed event, so completions of the two
        /// renderContent forms never reach each other's handlers.
        /// </summary>
        public void renderContent1Async(string in0, string in1, long in2, string in3, Map in4)
        {
            this.renderContent1Async(in0, in1, in2, in3, in4, null);
        }
        
        /// <summary>
        /// The Map in4 object is put into the array as is. It is serialized only when InvokeAsync
        /// builds the request, so changing it before that point could alter what is sent.
        /// </summary>
        public void renderContent1Async(string in0, string in1, long in2, string in3, Map in4, object userState)
        {
            if ((this.renderContent1OperationCompleted == null))
            {
                this.renderContent1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnrenderContent1OperationCompleted);
            }
            this.InvokeAsync("renderContent1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3,
                        in4}, this.renderContent1OperationCompleted, userState);
        }
        
        /// <summary>
        /// Converts the base-class arguments into renderContent1CompletedEventArgs and raises
        /// renderContent1Completed, if a handler is attached.
        /// </summary>
        private void OnrenderContent1OperationCompleted(object arg)
        {
            if ((this.renderContent1Completed != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.renderContent1Completed(this, new renderContent1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings in, a bool out. As with the other bool-returning operations, a missing value
        /// in the reply makes the unboxing cast throw rather than return false.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isDarkFeatureEnabledReturn")]
        public bool isDarkFeatureEnabled(string in0, string in1)
        {
            return ((bool)(this.Invoke("isDarkFeatureEnabled", new object[] {
                        in0,
                        in1})[0]));
        }
        
        /// <summary>
        /// Null user state; the completion arrives through isDarkFeatureEnabledCompleted with
        /// UserState set to null.
        /// </summary>
        public void isDarkFeatureEnabledAsync(string in0, string in1)
        {
            this.isDarkFeatureEnabledAsync(in0, in1, null);
        }
        
        public void isDarkFeatureEnabledAsync(string in0, string in1, object userState)
        {
            if ((this.isDarkFeatureEnabledOperationCompleted == null))
            {
                this.isDarkFeatureEnabledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisDarkFeatureEnabledOperationCompleted);
            }
            this.InvokeAsync("isDarkFeatureEnabled", new object[] {
                        in0,
                        in1}, this.isDarkFeatureEnabledOperationCompleted, userState);
        }
        
        /// <summary>
        /// Fires on the captured synchronization context, so a handler attached from a UI thread
        /// may touch UI objects directly.
        /// </summary>
        private void OnisDarkFeatureEnabledOperationCompleted(object arg)
        {
            if ((this.isDarkFeatureEnabledCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isDarkFeatureEnabledCompleted(this, new isDarkFeatureEnabledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same shape as isDarkFeatureEnabled: two string parameters sent positionally and a bool
        /// read from the hasGroupReturn element.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("hasGroupReturn")]
        public bool hasGroup(string in0, string in1)
        {
            return ((bool)(this.Invoke("hasGroup", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void hasGroupAsync(string in0, string in1)
        {
            this.hasGroupAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Each operation keeps its own callback field. Creating hasGroupOperationCompleted does
        /// not affect the other fields, and each field is filled only on its operation's first
        /// async call.
        /// </summary>
        public void hasGroupAsync(string in0, string in1, object userState)
        {
            if ((this.hasGroupOperationCompleted == null))
            {
                this.hasGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhasGroupOperationCompleted);
            }
            this.InvokeAsync("hasGroup", new object[] {
                        in0,
                        in1}, this.hasGroupOperationCompleted, userState);
        }
        
        /// <summary>
        /// The cast of arg assumes the base class always passes an InvokeCompletedEventArgs, which
        /// is what InvokeAsync posts to this callback.
        /// </summary>
        private void OnhasGroupOperationCompleted(object arg)
        {
            if ((this.hasGroupCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hasGroupCompleted(this, new hasGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three strings in, a string back read from exportSpaceReturn. This is the plain-name
        /// member of the exportSpace pair.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSpaceReturn")]
        public string exportSpace(string in0, string in1, string in2)
        {
            return ((string)(this.Invoke("exportSpace", new object[] {
                        in0,
                        in1,
                        in2})[0]));
        }
        
        /// <summary>
        /// Routes to the plain exportSpace operation, never to exportSpace1, because the name
        /// passed to InvokeAsync is fixed in the starter it calls.
        /// </summary>
        public void exportSpaceAsync(string in0, string in1, string in2)
        {
            this.exportSpaceAsync(in0, in1, in2, null);
        }
        
        public void exportSpaceAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.exportSpaceOperationCompleted == null))
            {
                this.exportSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSpaceOperationCompleted);
            }
            this.InvokeAsync("exportSpace", new object[] {
                        in0,
                        in1,
                        in2}, this.exportSpaceOperationCompleted, userState);
        }
        
        private void OnexportSpaceOperationCompleted(object arg)
        {
            if ((this.exportSpaceCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.exportSpaceCompleted(this, new exportSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Overload of exportSpace with an extra bool. It is registered as exportSpace1 so that
        /// Invoke, which looks methods up by string, can tell it apart from the three-string form,
        /// while the response element keeps the shared exportSpaceReturn name.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="exportSpace1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("exportSpaceReturn")]
        public string exportSpace(string in0, string in1, string in2, bool in3)
        {
            // in3 is boxed as a bool and sent as the fourth positional parameter. The message name
            // must match the WebMethod attribute on this overload.
            return ((string)(this.Invoke("exportSpace1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3})[0]));
        }
        
        public void exportSpace1Async(string in0, string in1, string in2, bool in3)
        {
            this.exportSpace1Async(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// Uses exportSpace1OperationCompleted, a field separate from the one the three-argument
        /// export uses, so both can be in flight at once without sharing a callback.
        /// </summary>
        public void exportSpace1Async(string in0, string in1, string in2, bool in3, object userState)
        {
            if ((this.exportSpace1OperationCompleted == null))
            {
                this.exportSpace1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnexportSpace1OperationCompleted);
            }
            this.InvokeAsync("exportSpace1", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.exportSpace1OperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises exportSpace1Completed. Handlers attached only to exportSpaceCompleted receive
        /// nothing from this overload.
        /// </summary>
        private void OnexportSpace1OperationCompleted(object arg)
        {
            if ((this.exportSpace1Completed != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.exportSpace1Completed(this, new exportSpace1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Three strings, passed in this order, and a bool result. Whether the value reports
        /// success or something else is decided by the service, not by this proxy.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removeUserFromGroupReturn")]
        public bool removeUserFromGroup(string in0, string in1, string in2)
        {
            return ((bool)(this.Invoke("removeUserFromGroup", new object[] {
                        in0,
                        in1,
                        in2})[0]));
        }
        
        public void removeUserFromGroupAsync(string in0, string in1, string in2)
        {
            this.removeUserFromGroupAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// If no handler is attached to removeUserFromGroupCompleted, the request is still sent and
        /// acted on by the service, but its result and any error are dropped.
        /// </summary>
        public void removeUserFromGroupAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.removeUserFromGroupOperationCompleted == null))
            {
                this.removeUserFromGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveUserFromGroupOperationCompleted);
            }
            this.InvokeAsync("removeUserFromGroup", new object[] {
                        in0,
                        in1,
                        in2}, this.removeUserFromGroupOperationCompleted, userState);
        }
        
        private void OnremoveUserFromGroupOperationCompleted(object arg)
        {
            if ((this.removeUserFromGroupCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removeUserFromGroupCompleted(this, new removeUserFromGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes a string and a bool. The bool argument is boxed into the array and the bool result
        /// is unboxed from element zero.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("setEnableWysiwygReturn")]
        public bool setEnableWysiwyg(string in0, bool in1)
        {
            return ((bool)(this.Invoke("setEnableWysiwyg", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void setEnableWysiwygAsync(string in0, bool in1)
        {
            this.setEnableWysiwygAsync(in0, in1, null);
        }
        
        /// <summary>
        /// The bool in1 goes in the array in the same position as in the blocking call. userState
        /// is not sent to the service; it stays local and is returned in the completed event.
        /// </summary>
        public void setEnableWysiwygAsync(string in0, bool in1, object userState)
        {
            if ((this.setEnableWysiwygOperationCompleted == null))
            {
                this.setEnableWysiwygOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetEnableWysiwygOperationCompleted);
            }
            this.InvokeAsync("setEnableWysiwyg", new object[] {
                        in0,
                        in1}, this.setEnableWysiwygOperationCompleted, userState);
        }
        
        private void OnsetEnableWysiwygOperationCompleted(object arg)
        {
            if ((this.setEnableWysiwygCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.setEnableWysiwygCompleted(this, new setEnableWysiwygCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The RemoteSpace argument is serialized with SOAP encoding according to its type's
        /// mapping. The RemoteSpace returned is a new object deserialized from the reply, not the
        /// instance that was passed in, so changes made by the service appear only on the returned
        /// object.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("addSpaceReturn")]
        public RemoteSpace addSpace(string in0, RemoteSpace in1)
        {
            // The cast to a single RemoteSpace, not an array, matches the declared return element.
            return ((RemoteSpace)(this.Invoke("addSpace", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void addSpaceAsync(string in0, RemoteSpace in1)
        {
            this.addSpaceAsync(in0, in1, null);
        }
        
        /// <summary>
        /// in1 is held in the array by reference until InvokeAsync serializes it, so the same
        /// object should stay unchanged until the request is written.
        /// </summary>
        public void addSpaceAsync(string in0, RemoteSpace in1, object userState)
        {
            if ((this.addSpaceOperationCompleted == null))
            {
                this.addSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddSpaceOperationCompleted);
            }
            this.InvokeAsync("addSpace", new object[] {
                        in0,
                        in1}, this.addSpaceOperationCompleted, userState);
        }
        
        private void OnaddSpaceOperationCompleted(object arg)
        {
            if ((this.addSpaceCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addSpaceCompleted(this, new addSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns string[] read from getUserGroupsReturn. A null from the service stays null, so
        /// callers iterating the result should check for it.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getUserGroupsReturn")]
        public string[] getUserGroups(string in0, string in1)
        {
            return ((string[])(this.Invoke("getUserGroups", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void getUserGroupsAsync(string in0, string in1)
        {
            this.getUserGroupsAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Same pattern as the other two-string starters. The completion comes back through
        /// getUserGroupsCompleted.
        /// </summary>
        public void getUserGroupsAsync(string in0, string in1, object userState)
        {
            if ((this.getUserGroupsOperationCompleted == null))
            {
                this.getUserGroupsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserGroupsOperationCompleted);
            }
            this.InvokeAsync("getUserGroups", new object[] {
                        in0,
                        in1}, this.getUserGroupsOperationCompleted, userState);
        }
        
        private void OngetUserGroupsOperationCompleted(object arg)
        {
            if ((this.getUserGroupsCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getUserGroupsCompleted(this, new getUserGroupsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a RemotePage and a RemotePageUpdateOptions after the leading string. Both objects
        /// are serialized into the request, and the RemotePage returned is freshly deserialized,
        /// separate from in1.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("updatePageReturn")]
        public RemotePage updatePage(string in0, RemotePage in1, RemotePageUpdateOptions in2)
        {
            return ((RemotePage)(this.Invoke("updatePage", new object[] {
                        in0,
                        in1,
                        in2})[0]));
        }
        
        public void updatePageAsync(string in0, RemotePage in1, RemotePageUpdateOptions in2)
        {
            this.updatePageAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// The three objects keep the blocking call's order. Reordering in1 and in2 here would not
        /// compile, because they have different types, but the string position still relies on
        /// order alone.
        /// </summary>
        public void updatePageAsync(string in0, RemotePage in1, RemotePageUpdateOptions in2, object userState)
        {
            if ((this.updatePageOperationCompleted == null))
            {
                this.updatePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdatePageOperationCompleted);
            }
            this.InvokeAsync("updatePage", new object[] {
                        in0,
                        in1,
                        in2}, this.updatePageOperationCompleted, userState);
        }
        
        /// <summary>
        /// Fires for every finished updatePage request. When calls overlap, UserState is the only
        /// value that ties a completion to its request.
        /// </summary>
        private void OnupdatePageOperationCompleted(object arg)
        {
            if ((this.updatePageCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updatePageCompleted(this, new updatePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two strings and a bool result, built the same way as isDarkFeatureEnabled and hasGroup.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("isPluginInstalledReturn")]
        public bool isPluginInstalled(string in0, string in1)
        {
            return ((bool)(this.Invoke("isPluginInstalled", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void isPluginInstalledAsync(string in0, string in1)
        {
            this.isPluginInstalledAsync(in0, in1, null);
        }
        
        public void isPluginInstalledAsync(string in0, string in1, object userState)
        {
            if ((this.isPluginInstalledOperationCompleted == null))
            {
                this.isPluginInstalledOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisPluginInstalledOperationCompleted);
            }
            this.InvokeAsync("isPluginInstalled", new object[] {
                        in0,
                        in1}, this.isPluginInstalledOperationCompleted, userState);
        }
        
        /// <summary>
        /// With no handler, the bool result is discarded along with any error.
        /// </summary>
        private void OnisPluginInstalledOperationCompleted(object arg)
        {
            if ((this.isPluginInstalledCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.isPluginInstalledCompleted(this, new isPluginInstalledCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// First getPageSummary overload. It takes three strings and is registered under the plain
        /// name.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageSummaryReturn")]
        public RemotePageSummary getPageSummary(string in0, string in1, string in2)
        {
            return ((RemotePageSummary)(this.Invoke("getPageSummary", new object[] {
                        in0,
                        in1,
                        in2})[0]));
        }
        
        public void getPageSummaryAsync(string in0, string in1, string in2)
        {
            this.getPageSummaryAsync(in0, in1, in2, null);
        }
        
        /// <summary>
        /// The three strings go in declaration order. The completion raises
        /// getPageSummaryCompleted, not the event of the long-based overload.
        /// </summary>
        public void getPageSummaryAsync(string in0, string in1, string in2, object userState)
        {
            if ((this.getPageSummaryOperationCompleted == null))
            {
                this.getPageSummaryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageSummaryOperationCompleted);
            }
            this.InvokeAsync("getPageSummary", new object[] {
                        in0,
                        in1,
                        in2}, this.getPageSummaryOperationCompleted, userState);
        }
        
        private void OngetPageSummaryOperationCompleted(object arg)
        {
            if ((this.getPageSummaryCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPageSummaryCompleted(this, new getPageSummaryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Overload taking a string and a long, registered as getPageSummary1. It shares the return
        /// element name and result type with the three-string form but is a separate remote
        /// operation with its own async members.
        /// </summary>
        [System.Web.Services.WebMethodAttribute(MessageName="getPageSummary1")]
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageSummaryReturn")]
        public RemotePageSummary getPageSummary(string in0, long in1)
        {
            // The long in1 is boxed and sent positionally. The message name here must match the
            // WebMethod attribute, or Invoke would resolve the other overload.
            return ((RemotePageSummary)(this.Invoke("getPageSummary1", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void getPageSummary1Async(string in0, long in1)
        {
            this.getPageSummary1Async(in0, in1, null);
        }
        
        /// <summary>
        /// Writes to getPageSummary1OperationCompleted only, leaving the three-string overload's
        /// callback field untouched.
        /// </summary>
        public void getPageSummary1Async(string in0, long in1, object userState)
        {
            if ((this.getPageSummary1OperationCompleted == null))
            {
                this.getPageSummary1OperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageSummary1OperationCompleted);
            }
            this.InvokeAsync("getPageSummary1", new object[] {
                        in0,
                        in1}, this.getPageSummary1OperationCompleted, userState);
        }
        
        private void OngetPageSummary1OperationCompleted(object arg)
        {
            if ((this.getPageSummary1Completed != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPageSummary1Completed(this, new getPageSummary1CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// A string and a long in, an array of RemotePageHistory out. A null array from the service
        /// stays null.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("getPageHistoryReturn")]
        public RemotePageHistory[] getPageHistory(string in0, long in1)
        {
            return ((RemotePageHistory[])(this.Invoke("getPageHistory", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void getPageHistoryAsync(string in0, long in1)
        {
            this.getPageHistoryAsync(in0, in1, null);
        }
        
        /// <summary>
        /// Same starter pattern. The long argument is boxed once into the array and not copied
        /// elsewhere.
        /// </summary>
        public void getPageHistoryAsync(string in0, long in1, object userState)
        {
            if ((this.getPageHistoryOperationCompleted == null))
            {
                this.getPageHistoryOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPageHistoryOperationCompleted);
            }
            this.InvokeAsync("getPageHistory", new object[] {
                        in0,
                        in1}, this.getPageHistoryOperationCompleted, userState);
        }
        
        private void OngetPageHistoryOperationCompleted(object arg)
        {
            if ((this.getPageHistoryCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getPageHistoryCompleted(this, new getPageHistoryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Two adjacent long parameters, in1 and in2, followed by a string. Because both are long,
        /// swapping them compiles and sends a request with the two values reversed, so their order
        /// must follow the signature.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("movePageReturn")]
        public bool movePage(string in0, long in1, long in2, string in3)
        {
            return ((bool)(this.Invoke("movePage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3})[0]));
        }
        
        public void movePageAsync(string in0, long in1, long in2, string in3)
        {
            this.movePageAsync(in0, in1, in2, in3, null);
        }
        
        /// <summary>
        /// The same two longs are packed in the same positions as in the blocking call.
        /// </summary>
        public void movePageAsync(string in0, long in1, long in2, string in3, object userState)
        {
            if ((this.movePageOperationCompleted == null))
            {
                this.movePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmovePageOperationCompleted);
            }
            this.InvokeAsync("movePage", new object[] {
                        in0,
                        in1,
                        in2,
                        in3}, this.movePageOperationCompleted, userState);
        }
        
        private void OnmovePageOperationCompleted(object arg)
        {
            if ((this.movePageCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.movePageCompleted(this, new movePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// A string and a long in, a bool out. The result is unboxed from element zero like the
        /// other bool-returning operations.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("removePageReturn")]
        public bool removePage(string in0, long in1)
        {
            return ((bool)(this.Invoke("removePage", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void removePageAsync(string in0, long in1)
        {
            this.removePageAsync(in0, in1, null);
        }
        
        /// <summary>
        /// As with removeUserFromGroup, the request takes effect on the service even if nobody
        /// listens to removePageCompleted.
        /// </summary>
        public void removePageAsync(string in0, long in1, object userState)
        {
            if ((this.removePageOperationCompleted == null))
            {
                this.removePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremovePageOperationCompleted);
            }
            this.InvokeAsync("removePage", new object[] {
                        in0,
                        in1}, this.removePageOperationCompleted, userState);
        }
        
        private void OnremovePageOperationCompleted(object arg)
        {
            if ((this.removePageCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.removePageCompleted(this, new removePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The RemotePage in1 is serialized into the request. The RemotePage returned is the
        /// deserialized reply and a distinct object from in1.
        /// </summary>
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: System.Xml.Serialization.SoapElementAttribute("storePageReturn")]
        public RemotePage storePage(string in0, RemotePage in1)
        {
            return ((RemotePage)(this.Invoke("storePage", new object[] {
                        in0,
                        in1})[0]));
        }
        
        public void storePageAsync(string in0, RemotePage in1)
        {
            this.storePageAsync(in0, in1, null);
        }
        
        /// <summary>
        /// The RemotePage is held by reference in the array until InvokeAsync serializes it.
        /// </summary>
        public void storePageAsync(string in0, RemotePage in1, object userState)
        {
            if ((this.storePageOperationCompleted == null))
            {
                this.storePageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstorePageOperationCompleted);
            }
            this.InvokeAsync("storePage", new object[] {
                        in0,
                        in1}, this.storePageOperationCompleted, userState);
        }
        
        /// <summary>
        /// Completion for storePage. As in every completion method here, the event fires only when
        /// the field is non-null, and the raw Results array goes to the typed args unchanged.
        /// </summary>
        private void OnstorePageOperationCompleted(object arg)
        {
            if ((this.storePageCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.storePageCompleted(this, new storePageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
