/*
 * Wraps a set of remote SOAP operations on the shared client proxy: purging from trash, adding,
 * removing and querying page and space watches, creating or storing spaces and space groups, and
 * granting space and global permissions. Each operation has a blocking method that passes its own
 * name and a positional argument array to Invoke and casts the first result. Each also has two
 * async overloads that start InvokeAsync with a cached SendOrPostCallback. Each completion handler
 * turns the framework's InvokeCompletedEventArgs into a typed event-args object and raises that
 * operation's completion event.
 */
using System.Threading;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace SOLVARIO.Outputs.com.atlassian.developer
{
    public partial class ConfluenceSoapServiceService : SoapHttpClientProtocol
    {
        /// <summary>
        /// Blocking call. The attribute marks an RPC-style SOAP operation with an empty SOAPAction
        /// and separate request and response namespaces, and the return attribute names the
        /// response element the result is read from.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("purgeFromTrashReturn")]
        public bool purgeFromTrash(string in0, string in1, long in2)
        {
            // Invoke looks the operation up by this exact string, so it must stay equal to the C#
            // method name; renaming one without the other breaks the call. Arguments are matched
            // by position, so the array keeps the declared order in0, in1, in2. A SOAP fault comes
            // back as a thrown SoapException, not as a false result.
            object[] results = this.Invoke("purgeFromTrash", new object[] { in0, in1, in2 });
            // The method has no out or ref parameters, so the response's only value sits in slot 0
            // and is unboxed to bool.
            return (bool)results[0];
        }

        /// <summary>
        /// Passes a null userState, so completions of calls started through this overload report a
        /// null UserState and can't be told apart from each other.
        /// </summary>
        public void purgeFromTrashAsync(string in0, string in1, long in2)
        {
            this.purgeFromTrashAsync(in0, in1, in2, null);
        }

        /// <summary>
        /// Returns at once; the outcome arrives later through the completion event that the
        /// callback wired up here raises.
        /// </summary>
        public void purgeFromTrashAsync(string in0, string in1, long in2, object userState)
        {
            // The delegate is built on the first async call and kept in the field, so every later
            // async call of this operation reuses the same instance.
            if (this.purgeFromTrashOperationCompleted == null)
                this.purgeFromTrashOperationCompleted = new SendOrPostCallback(this.OnpurgeFromTrashOperationCompleted);
            // The callback is posted through the synchronization context that was current when
            // this call began, so on a UI thread the completion event is raised back on that
            // thread.
            this.InvokeAsync("purgeFromTrash", new object[] { in0, in1, in2 }, this.purgeFromTrashOperationCompleted, userState);
        }

        /// <summary>
        /// Runs once per finished async call. With no subscriber, the outcome, including any error
        /// or cancellation, is discarded.
        /// </summary>
        private void OnpurgeFromTrashOperationCompleted(object arg)
        {
            if (this.purgeFromTrashCompleted != null)
            {
                // The callback argument is the InvokeCompletedEventArgs that InvokeAsync produced.
                // It carries the raw results array together with the error, the cancelled flag and
                // the userState.
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                // The raw array is handed on without being read, so an errored or cancelled call
                // does not throw inside this handler.
                this.purgeFromTrashCompleted(this, new purgeFromTrashCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two-argument operation taking a string and a 64-bit id. A long serializes as a 64-bit
        /// integer, so an id such as 4294967296, beyond int range, travels unchanged.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("watchPageReturn")]
        public bool watchPage(string in0, long in1)
        {
            // Argument order here is string then long, matching the signature; swapping them would
            // send the values under the wrong parameter positions.
            object[] results = this.Invoke("watchPage", new object[] { in0, in1 });
            // Unboxing a null slot would throw NullReferenceException rather than produce false.
            // The array-returning operations further down cast instead, which lets null through.
            return (bool)results[0];
        }

        public void watchPageAsync(string in0, long in1)
        {
            // Delegates to the three-argument overload with userState null.
            this.watchPageAsync(in0, in1, null);
        }

        public void watchPageAsync(string in0, long in1, object userState)
        {
            // The lazy creation is not locked: two threads making their first call together may
            // each build a delegate, and the last write wins. Either delegate points at the same
            // handler.
            if (this.watchPageOperationCompleted == null)
                this.watchPageOperationCompleted = new SendOrPostCallback(this.OnwatchPageOperationCompleted);
            // Two values go out: in0 and the long id in1.
            this.InvokeAsync("watchPage", new object[] { in0, in1 }, this.watchPageOperationCompleted, userState);
        }

        private void OnwatchPageOperationCompleted(object arg)
        {
            // The event is read twice, once for the check and once for the call. Its subscriber
            // list is the only state this handler consults.
            if (this.watchPageCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                // Builds the typed args for this operation from the same four values every handler
                // copies.
                this.watchPageCompleted(this, new watchPageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Same string-long pair as the single-page watch, plus a trailing string in2.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("watchPageForUserReturn")]
        public bool watchPageForUser(string in0, long in1, string in2)
        {
            // Three positional arguments; in2 is last, matching its place in the signature.
            object[] results = this.Invoke("watchPageForUser", new object[] { in0, in1, in2 });
            return (bool)results[0];
        }

        public void watchPageForUserAsync(string in0, long in1, string in2)
        {
            this.watchPageForUserAsync(in0, in1, in2, null);
        }

        public void watchPageForUserAsync(string in0, long in1, string in2, object userState)
        {
            // This operation's callback field is separate from the other operations' fields, so
            // handlers never share a delegate.
            if (this.watchPageForUserOperationCompleted == null)
                this.watchPageForUserOperationCompleted = new SendOrPostCallback(this.OnwatchPageForUserOperationCompleted);
            // The completion for this call reaches watchPageForUserCompleted, not the plain
            // page-watch event.
            this.InvokeAsync("watchPageForUser", new object[] { in0, in1, in2 }, this.watchPageForUserOperationCompleted, userState);
        }

        private void OnwatchPageForUserOperationCompleted(object arg)
        {
            // If the event has no subscriber, the bool result of a finished call is never looked
            // at.
            if (this.watchPageForUserCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.watchPageForUserCompleted(this, new watchPageForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Unlike the page operations, both arguments are strings; there is no numeric id.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("watchSpaceReturn")]
        public bool watchSpace(string in0, string in1)
        {
            // Sends in0 and in1 as two string parameters, in that order.
            object[] results = this.Invoke("watchSpace", new object[] { in0, in1 });
            return (bool)results[0];
        }

        public void watchSpaceAsync(string in0, string in1)
        {
            this.watchSpaceAsync(in0, in1, null);
        }

        public void watchSpaceAsync(string in0, string in1, object userState)
        {
            // Built once per client instance, since the field belongs to this object.
            if (this.watchSpaceOperationCompleted == null)
                this.watchSpaceOperationCompleted = new SendOrPostCallback(this.OnwatchSpaceOperationCompleted);
            // Each call gets its own request. Several watchSpaceAsync calls may be outstanding and
            // complete in any order; userState is the value that tells them apart.
            this.InvokeAsync("watchSpace", new object[] { in0, in1 }, this.watchSpaceOperationCompleted, userState);
        }

        private void OnwatchSpaceOperationCompleted(object arg)
        {
            // Without a subscriber, a failed space watch leaves no trace.
            if (this.watchSpaceCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.watchSpaceCompleted(this, new watchSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Takes the same string-long shape as the single-page watch, with its own operation name
        /// and response element.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("removePageWatchReturn")]
        public bool removePageWatch(string in0, long in1)
        {
            // The operation name string selects which server method runs, so a copy-and-paste slip
            // here would silently call the wrong operation.
            object[] results = this.Invoke("removePageWatch", new object[] { in0, in1 });
            return (bool)results[0];
        }

        public void removePageWatchAsync(string in0, long in1)
        {
            // Null userState again, for callers that don't track individual calls.
            this.removePageWatchAsync(in0, in1, null);
        }

        public void removePageWatchAsync(string in0, long in1, object userState)
        {
            // Same lazy cache as the others, keyed to this operation's own field.
            if (this.removePageWatchOperationCompleted == null)
                this.removePageWatchOperationCompleted = new SendOrPostCallback(this.OnremovePageWatchOperationCompleted);
            this.InvokeAsync("removePageWatch", new object[] { in0, in1 }, this.removePageWatchOperationCompleted, userState);
        }

        private void OnremovePageWatchOperationCompleted(object arg)
        {
            if (this.removePageWatchCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.removePageWatchCompleted(this, new removePageWatchCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Same two-string shape as the space watch.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("removeSpaceWatchReturn")]
        public bool removeSpaceWatch(string in0, string in1)
        {
            // Positional order matches the signature: in0, then in1.
            object[] results = this.Invoke("removeSpaceWatch", new object[] { in0, in1 });
            return (bool)results[0];
        }

        public void removeSpaceWatchAsync(string in0, string in1)
        {
            this.removeSpaceWatchAsync(in0, in1, null);
        }

        public void removeSpaceWatchAsync(string in0, string in1, object userState)
        {
            // The callback is created only on the first async call; the blocking method never
            // touches this field.
            if (this.removeSpaceWatchOperationCompleted == null)
                this.removeSpaceWatchOperationCompleted = new SendOrPostCallback(this.OnremoveSpaceWatchOperationCompleted);
            this.InvokeAsync("removeSpaceWatch", new object[] { in0, in1 }, this.removeSpaceWatchOperationCompleted, userState);
        }

        private void OnremoveSpaceWatchOperationCompleted(object arg)
        {
            // The callback arrives on the posting context, so subscribers can touch thread-bound
            // state without marshalling.
            if (this.removeSpaceWatchCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.removeSpaceWatchCompleted(this, new removeSpaceWatchCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Three arguments, string, long and string, in the same layout as the per-user page watch.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("removePageWatchForUserReturn")]
        public bool removePageWatchForUser(string in0, long in1, string in2)
        {
            // in2 is the third element and must stay there to line up with the third parameter.
            object[] results = this.Invoke("removePageWatchForUser", new object[] { in0, in1, in2 });
            return (bool)results[0];
        }

        public void removePageWatchForUserAsync(string in0, long in1, string in2)
        {
            this.removePageWatchForUserAsync(in0, in1, in2, null);
        }

        public void removePageWatchForUserAsync(string in0, long in1, string in2, object userState)
        {
            if (this.removePageWatchForUserOperationCompleted == null)
                this.removePageWatchForUserOperationCompleted = new SendOrPostCallback(this.OnremovePageWatchForUserOperationCompleted);
            // Forwards the caller's userState unchanged; it comes back in the completion args.
            this.InvokeAsync("removePageWatchForUser", new object[] { in0, in1, in2 }, this.removePageWatchForUserOperationCompleted, userState);
        }

        private void OnremovePageWatchForUserOperationCompleted(object arg)
        {
            // Nothing is raised if no handler is attached, so callers that need the result must
            // subscribe before starting the call.
            if (this.removePageWatchForUserCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.removePageWatchForUserCompleted(this, new removePageWatchForUserCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Returns an array of RemoteUser rather than a bool; the array type must match what the
        /// serializer builds for the response element.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getWatchersForPageReturn")]
        public RemoteUser[] getWatchersForPage(string in0, long in1)
        {
            object[] results = this.Invoke("getWatchersForPage", new object[] { in0, in1 });
            // This is a reference cast, so a null slot yields a null array, not an exception;
            // callers should check for null before iterating.
            return (RemoteUser[])results[0];
        }

        public void getWatchersForPageAsync(string in0, long in1)
        {
            this.getWatchersForPageAsync(in0, in1, null);
        }

        public void getWatchersForPageAsync(string in0, long in1, object userState)
        {
            if (this.getWatchersForPageOperationCompleted == null)
                this.getWatchersForPageOperationCompleted = new SendOrPostCallback(this.OngetWatchersForPageOperationCompleted);
            // The resulting RemoteUser[] is delivered through the typed event args, not returned
            // here.
            this.InvokeAsync("getWatchersForPage", new object[] { in0, in1 }, this.getWatchersForPageOperationCompleted, userState);
        }

        private void OngetWatchersForPageOperationCompleted(object arg)
        {
            if (this.getWatchersForPageCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                // The results array is passed through; its slot 0 holds the user array once the
                // call succeeds.
                this.getWatchersForPageCompleted(this, new getWatchersForPageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Four string arguments, all the same type, so a mix-up in their order compiles and only
        /// shows as wrong behaviour at run time.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("isWatchingSpaceForTypeReturn")]
        public bool isWatchingSpaceForType(string in0, string in1, string in2, string in3)
        {
            // The array lists in0 to in3 in declared order; the service receives them
            // positionally.
            object[] results = this.Invoke("isWatchingSpaceForType", new object[] { in0, in1, in2, in3 });
            return (bool)results[0];
        }

        public void isWatchingSpaceForTypeAsync(string in0, string in1, string in2, string in3)
        {
            // Forwards all four strings plus a null userState.
            this.isWatchingSpaceForTypeAsync(in0, in1, in2, in3, null);
        }

        public void isWatchingSpaceForTypeAsync(string in0, string in1, string in2, string in3, object userState)
        {
            if (this.isWatchingSpaceForTypeOperationCompleted == null)
                this.isWatchingSpaceForTypeOperationCompleted = new SendOrPostCallback(this.OnisWatchingSpaceForTypeOperationCompleted);
            // The four arguments go into a fresh array per call, so the caller's later changes to
            // its variables don't affect a request already started.
            this.InvokeAsync("isWatchingSpaceForType", new object[] { in0, in1, in2, in3 }, this.isWatchingSpaceForTypeOperationCompleted, userState);
        }

        private void OnisWatchingSpaceForTypeOperationCompleted(object arg)
        {
            if (this.isWatchingSpaceForTypeCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.isWatchingSpaceForTypeCompleted(this, new isWatchingSpaceForTypeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Two strings in, an array of RemoteUser out, by the same pattern as the page-watcher
        /// lookup.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getWatchersForSpaceReturn")]
        public RemoteUser[] getWatchersForSpace(string in0, string in1)
        {
            object[] results = this.Invoke("getWatchersForSpace", new object[] { in0, in1 });
            // Null passes through the reference cast; an empty array and null are different
            // outcomes to a caller.
            return (RemoteUser[])results[0];
        }

        public void getWatchersForSpaceAsync(string in0, string in1)
        {
            this.getWatchersForSpaceAsync(in0, in1, null);
        }

        public void getWatchersForSpaceAsync(string in0, string in1, object userState)
        {
            if (this.getWatchersForSpaceOperationCompleted == null)
                this.getWatchersForSpaceOperationCompleted = new SendOrPostCallback(this.OngetWatchersForSpaceOperationCompleted);
            // The user array arrives through getWatchersForSpaceCompleted.
            this.InvokeAsync("getWatchersForSpace", new object[] { in0, in1 }, this.getWatchersForSpaceOperationCompleted, userState);
        }

        private void OngetWatchersForSpaceOperationCompleted(object arg)
        {
            if (this.getWatchersForSpaceCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.getWatchersForSpaceCompleted(this, new getWatchersForSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Returns summaries, RemoteSpaceSummary[], not full RemoteSpace objects.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getSpacesInGroupReturn")]
        public RemoteSpaceSummary[] getSpacesInGroup(string in0, string in1)
        {
            object[] results = this.Invoke("getSpacesInGroup", new object[] { in0, in1 });
            // Same nullable array cast as the watcher lookups.
            return (RemoteSpaceSummary[])results[0];
        }

        public void getSpacesInGroupAsync(string in0, string in1)
        {
            this.getSpacesInGroupAsync(in0, in1, null);
        }

        public void getSpacesInGroupAsync(string in0, string in1, object userState)
        {
            if (this.getSpacesInGroupOperationCompleted == null)
                this.getSpacesInGroupOperationCompleted = new SendOrPostCallback(this.OngetSpacesInGroupOperationCompleted);
            this.InvokeAsync("getSpacesInGroup", new object[] { in0, in1 }, this.getSpacesInGroupOperationCompleted, userState);
        }

        private void OngetSpacesInGroupOperationCompleted(object arg)
        {
            if (this.getSpacesInGroupCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.getSpacesInGroupCompleted(this, new getSpacesInGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Sends a whole RemoteSpace object as the second parameter and gets a RemoteSpace back.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addSpaceWithDefaultPermissionsReturn")]
        public RemoteSpace addSpaceWithDefaultPermissions(string in0, RemoteSpace in1)
        {
            // in1 is serialized from its public members at call time; the object returned in slot
            // 0 is a newly deserialized instance, not in1 itself.
            object[] results = this.Invoke("addSpaceWithDefaultPermissions", new object[] { in0, in1 });
            // The cast to RemoteSpace lets a null result through.
            return (RemoteSpace)results[0];
        }

        public void addSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1)
        {
            this.addSpaceWithDefaultPermissionsAsync(in0, in1, null);
        }

        public void addSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1, object userState)
        {
            if (this.addSpaceWithDefaultPermissionsOperationCompleted == null)
                this.addSpaceWithDefaultPermissionsOperationCompleted = new SendOrPostCallback(this.OnaddSpaceWithDefaultPermissionsOperationCompleted);
            // The RemoteSpace argument is serialized when the request is sent.
            this.InvokeAsync("addSpaceWithDefaultPermissions", new object[] { in0, in1 }, this.addSpaceWithDefaultPermissionsOperationCompleted, userState);
        }

        private void OnaddSpaceWithDefaultPermissionsOperationCompleted(object arg)
        {
            if (this.addSpaceWithDefaultPermissionsCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.addSpaceWithDefaultPermissionsCompleted(this, new addSpaceWithDefaultPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Same signature as the default-permission space creation but a different operation name;
        /// the string passed to Invoke is the only thing that distinguishes them on the wire.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("storeSpaceReturn")]
        public RemoteSpace storeSpace(string in0, RemoteSpace in1)
        {
            // The returned RemoteSpace is the server's reply; the passed-in in1 is not updated.
            object[] results = this.Invoke("storeSpace", new object[] { in0, in1 });
            return (RemoteSpace)results[0];
        }

        public void storeSpaceAsync(string in0, RemoteSpace in1)
        {
            this.storeSpaceAsync(in0, in1, null);
        }

        public void storeSpaceAsync(string in0, RemoteSpace in1, object userState)
        {
            if (this.storeSpaceOperationCompleted == null)
                this.storeSpaceOperationCompleted = new SendOrPostCallback(this.OnstoreSpaceOperationCompleted);
            // The stored space comes back through storeSpaceCompleted.
            this.InvokeAsync("storeSpace", new object[] { in0, in1 }, this.storeSpaceOperationCompleted, userState);
        }

        private void OnstoreSpaceOperationCompleted(object arg)
        {
            if (this.storeSpaceCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.storeSpaceCompleted(this, new storeSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Sends and returns a RemoteSpaceGroup instead of a RemoteSpace.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addSpaceGroupReturn")]
        public RemoteSpaceGroup addSpaceGroup(string in0, RemoteSpaceGroup in1)
        {
            // Slot 0 is cast to RemoteSpaceGroup; a null reply passes through as null.
            object[] results = this.Invoke("addSpaceGroup", new object[] { in0, in1 });
            return (RemoteSpaceGroup)results[0];
        }

        public void addSpaceGroupAsync(string in0, RemoteSpaceGroup in1)
        {
            this.addSpaceGroupAsync(in0, in1, null);
        }

        public void addSpaceGroupAsync(string in0, RemoteSpaceGroup in1, object userState)
        {
            if (this.addSpaceGroupOperationCompleted == null)
                this.addSpaceGroupOperationCompleted = new SendOrPostCallback(this.OnaddSpaceGroupOperationCompleted);
            this.InvokeAsync("addSpaceGroup", new object[] { in0, in1 }, this.addSpaceGroupOperationCompleted, userState);
        }

        private void OnaddSpaceGroupOperationCompleted(object arg)
        {
            if (this.addSpaceGroupCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.addSpaceGroupCompleted(this, new addSpaceGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Three arguments: a string, a RemoteSpace and a trailing string in2.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addPersonalSpaceWithDefaultPermissionsReturn")]
        public RemoteSpace addPersonalSpaceWithDefaultPermissions(string in0, RemoteSpace in1, string in2)
        {
            // The RemoteSpace sits in the middle of the array, matching its place in the
            // signature.
            object[] results = this.Invoke("addPersonalSpaceWithDefaultPermissions", new object[] { in0, in1, in2 });
            return (RemoteSpace)results[0];
        }

        public void addPersonalSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1, string in2)
        {
            this.addPersonalSpaceWithDefaultPermissionsAsync(in0, in1, in2, null);
        }

        public void addPersonalSpaceWithDefaultPermissionsAsync(string in0, RemoteSpace in1, string in2, object userState)
        {
            if (this.addPersonalSpaceWithDefaultPermissionsOperationCompleted == null)
                this.addPersonalSpaceWithDefaultPermissionsOperationCompleted = new SendOrPostCallback(this.OnaddPersonalSpaceWithDefaultPermissionsOperationCompleted);
            this.InvokeAsync("addPersonalSpaceWithDefaultPermissions", new object[] { in0, in1, in2 }, this.addPersonalSpaceWithDefaultPermissionsOperationCompleted, userState);
        }

        private void OnaddPersonalSpaceWithDefaultPermissionsOperationCompleted(object arg)
        {
            if (this.addPersonalSpaceWithDefaultPermissionsCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.addPersonalSpaceWithDefaultPermissionsCompleted(this, new addPersonalSpaceWithDefaultPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Same three-argument shape as the variant above, under a different operation name.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addPersonalSpaceReturn")]
        public RemoteSpace addPersonalSpace(string in0, RemoteSpace in1, string in2)
        {
            // Invoke picks the operation by this string, so it must stay distinct from the
            // default-permissions name.
            object[] results = this.Invoke("addPersonalSpace", new object[] { in0, in1, in2 });
            return (RemoteSpace)results[0];
        }

        public void addPersonalSpaceAsync(string in0, RemoteSpace in1, string in2)
        {
            this.addPersonalSpaceAsync(in0, in1, in2, null);
        }

        public void addPersonalSpaceAsync(string in0, RemoteSpace in1, string in2, object userState)
        {
            if (this.addPersonalSpaceOperationCompleted == null)
                this.addPersonalSpaceOperationCompleted = new SendOrPostCallback(this.OnaddPersonalSpaceOperationCompleted);
            this.InvokeAsync("addPersonalSpace", new object[] { in0, in1, in2 }, this.addPersonalSpaceOperationCompleted, userState);
        }

        private void OnaddPersonalSpaceOperationCompleted(object arg)
        {
            if (this.addPersonalSpaceCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.addPersonalSpaceCompleted(this, new addPersonalSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// The single-argument operation here; it returns a string array.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("getSpaceLevelPermissionsReturn")]
        public string[] getSpaceLevelPermissions(string in0)
        {
            // Even a single argument goes inside an object array, because Invoke always takes
            // parameters as an array.
            object[] results = this.Invoke("getSpaceLevelPermissions", new object[] { in0 });
            // A reference cast to string[]; null passes through.
            return (string[])results[0];
        }

        public void getSpaceLevelPermissionsAsync(string in0)
        {
            // With one real argument, this overload's second parameter is the null userState.
            this.getSpaceLevelPermissionsAsync(in0, null);
        }

        public void getSpaceLevelPermissionsAsync(string in0, object userState)
        {
            if (this.getSpaceLevelPermissionsOperationCompleted == null)
                this.getSpaceLevelPermissionsOperationCompleted = new SendOrPostCallback(this.OngetSpaceLevelPermissionsOperationCompleted);
            this.InvokeAsync("getSpaceLevelPermissions", new object[] { in0 }, this.getSpaceLevelPermissionsOperationCompleted, userState);
        }

        private void OngetSpaceLevelPermissionsOperationCompleted(object arg)
        {
            if (this.getSpaceLevelPermissionsCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.getSpaceLevelPermissionsCompleted(this, new getSpaceLevelPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Four strings in, a bool out; all four share one type, so their order is not checked by
        /// the compiler.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addPermissionToSpaceReturn")]
        public bool addPermissionToSpace(string in0, string in1, string in2, string in3)
        {
            // in0 to in3 are sent positionally, in declared order.
            object[] results = this.Invoke("addPermissionToSpace", new object[] { in0, in1, in2, in3 });
            return (bool)results[0];
        }

        public void addPermissionToSpaceAsync(string in0, string in1, string in2, string in3)
        {
            this.addPermissionToSpaceAsync(in0, in1, in2, in3, null);
        }

        public void addPermissionToSpaceAsync(string in0, string in1, string in2, string in3, object userState)
        {
            if (this.addPermissionToSpaceOperationCompleted == null)
                this.addPermissionToSpaceOperationCompleted = new SendOrPostCallback(this.OnaddPermissionToSpaceOperationCompleted);
            this.InvokeAsync("addPermissionToSpace", new object[] { in0, in1, in2, in3 }, this.addPermissionToSpaceOperationCompleted, userState);
        }

        private void OnaddPermissionToSpaceOperationCompleted(object arg)
        {
            if (this.addPermissionToSpaceCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.addPermissionToSpaceCompleted(this, new addPermissionToSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// The second parameter is a string array.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addGlobalPermissionsReturn")]
        public bool addGlobalPermissions(string in0, string[] in1, string in2)
        {
            // in1 is placed as a single element of the new object array, so the whole string array
            // travels as one parameter rather than being spread across several.
            object[] results = this.Invoke("addGlobalPermissions", new object[] { in0, in1, in2 });
            return (bool)results[0];
        }

        public void addGlobalPermissionsAsync(string in0, string[] in1, string in2)
        {
            this.addGlobalPermissionsAsync(in0, in1, in2, null);
        }

        public void addGlobalPermissionsAsync(string in0, string[] in1, string in2, object userState)
        {
            if (this.addGlobalPermissionsOperationCompleted == null)
                this.addGlobalPermissionsOperationCompleted = new SendOrPostCallback(this.OnaddGlobalPermissionsOperationCompleted);
            // The string array goes out as one parameter alongside in0 and in2.
            this.InvokeAsync("addGlobalPermissions", new object[] { in0, in1, in2 }, this.addGlobalPermissionsOperationCompleted, userState);
        }

        private void OnaddGlobalPermissionsOperationCompleted(object arg)
        {
            if (this.addGlobalPermissionsCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                this.addGlobalPermissionsCompleted(this, new addGlobalPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        /// <summary>
        /// Singular form: in1 is one string, where the plural operation takes an array.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://soap.rpc.confluence.atlassian.com", ResponseNamespace = "https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
        [return: SoapElement("addGlobalPermissionReturn")]
        public bool addGlobalPermission(string in0, string in1, string in2)
        {
            // Three string arguments, sent in order; the operation name differs from the plural
            // form by one letter, so keep the two strings exact.
            object[] results = this.Invoke("addGlobalPermission", new object[] { in0, in1, in2 });
            return (bool)results[0];
        }

        public void addGlobalPermissionAsync(string in0, string in1, string in2)
        {
            // Forwards to the userState overload with null.
            this.addGlobalPermissionAsync(in0, in1, in2, null);
        }

        public void addGlobalPermissionAsync(string in0, string in1, string in2, object userState)
        {
            // Lazily builds and caches the completion callback for this operation, as the others
            // do.
            if (this.addGlobalPermissionOperationCompleted == null)
                this.addGlobalPermissionOperationCompleted = new SendOrPostCallback(this.OnaddGlobalPermissionOperationCompleted);
            // Starts the request and returns; the outcome reaches the caller only through the
            // callback wired up just above.
            this.InvokeAsync("addGlobalPermission", new object[] { in0, in1, in2 }, this.addGlobalPermissionOperationCompleted, userState);
        }
    }
}
