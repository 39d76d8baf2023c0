/*
 * Exposes remote SOAP RPC operations on the partial client class, covering comments, page trees,
 * attachments, users, labels, spaces, permissions and watch checks. Each blocking method packs its
 * arguments into an object array in parameter order. It passes that array with the operation name
 * to the base class Invoke, then casts the first element of the returned array to its declared
 * return type. Each Async overload without userState forwards null to a fuller overload. That
 * overload lazily creates a SendOrPostCallback field once and passes it to InvokeAsync. When the
 * call finishes, the base class calls that callback, which rewraps the InvokeCompletedEventArgs
 * into the operation's completed-event arguments and raises the event only when a handler is
 * attached.
 */
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;

namespace SOLVARIO.Outputs.com.atlassian.developer
{
	/// <remarks/>
	public partial class ConfluenceSoapServiceService : System.Web.Services.Protocols.SoapHttpClientProtocol {

		/// <remarks/>
		public void getCommentsAsync(string in0, long in1, object userState) {
			// The callback delegate is created on the first async call and kept in this field, so
			// later getComments calls on the same instance reuse one delegate pointing at the
			// private handler below.
			if ((this.getCommentsOperationCompleted == null)) {
				this.getCommentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetCommentsOperationCompleted);
			}
			// InvokeAsync returns at once; the name string must match the operation the base class
			// knows, and the array order must follow the parameters because values are serialized
			// by position, so in0 goes before in1. userState comes back unchanged in the completed
			// event, which lets a caller tell overlapping calls apart.
			this.InvokeAsync("getComments", new object[] {
						in0,
						in1}, this.getCommentsOperationCompleted, userState);
		}
		
		/// <summary>
		/// Called by the base class when the request ends, through the synchronization context
		/// captured when InvokeAsync was called. With no handler attached to getCommentsCompleted,
		/// the results and any error are discarded without notice.
		/// </summary>
		private void OngetCommentsOperationCompleted(object arg) {
			if ((this.getCommentsCompleted != null)) {
				// The base class hands this callback an InvokeCompletedEventArgs, so the cast
				// matches what InvokeAsync delivers.
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Results, Error, Cancelled and UserState are copied in that order into the typed
				// arguments; a failed call reports its exception through Error instead of throwing
				// here.
				this.getCommentsCompleted(this, new getCommentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("addCommentReturn")]
		public RemoteComment addComment(string in0, RemoteComment in1) {
			// Invoke blocks until the response arrives; a SOAP fault from the server is thrown
			// here as a SoapException, and a transport failure as a WebException, instead of being
			// returned. The comment object in1 is serialized whole as an encoded RPC parameter.
			object[] results = this.Invoke("addComment", new object[] {
						in0,
						in1});
			// results[0] holds the element named addCommentReturn by the return attribute,
			// deserialized as a RemoteComment, so the cast matches the declared return type.
			return ((RemoteComment)(results[0]));
		}
		
		/// <remarks/>
		public void addCommentAsync(string in0, RemoteComment in1) {
			// Sends null as userState, so a handler cannot use state to match this completion to
			// its call.
			this.addCommentAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void addCommentAsync(string in0, RemoteComment in1, object userState) {
			// Same lazy one-time delegate creation as the other async methods, kept in a field of
			// its own for addComment.
			if ((this.addCommentOperationCompleted == null)) {
				this.addCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddCommentOperationCompleted);
			}
			// The two values are queued in parameter order; the call runs in the background and
			// its outcome arrives only through addCommentCompleted.
			this.InvokeAsync("addComment", new object[] {
						in0,
						in1}, this.addCommentOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises addCommentCompleted on the captured context; without a subscriber the returned
		/// comment is lost.
		/// </summary>
		private void OnaddCommentOperationCompleted(object arg) {
			if ((this.addCommentCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// The raw results array goes to the typed arguments, which handle reading the
				// returned comment from it.
				this.addCommentCompleted(this, new addCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("removeCommentReturn")]
		public bool removeComment(string in0, long in1) {
			// The id in1 is sent as a long and the server's answer comes back as a boxed boolean
			// in the first result slot.
			object[] results = this.Invoke("removeComment", new object[] {
						in0,
						in1});
			// Unboxing the first result yields the success flag that the removeCommentReturn
			// element carries.
			return ((bool)(results[0]));
		}
		
		/// <remarks/>
		public void removeCommentAsync(string in0, long in1) {
			// Convenience overload: it sends null as userState to the full overload.
			this.removeCommentAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void removeCommentAsync(string in0, long in1, object userState) {
			// A single delegate per instance serves every removeComment async call, created here
			// only if none exists yet.
			if ((this.removeCommentOperationCompleted == null)) {
				this.removeCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnremoveCommentOperationCompleted);
			}
			// The operation name string and the argument order must stay in step with the
			// synchronous removeComment above, since both go through the same operation.
			this.InvokeAsync("removeComment", new object[] {
						in0,
						in1}, this.removeCommentOperationCompleted, userState);
		}
		
		/// <summary>
		/// Turns the base-class completion into removeCommentCompleted; errors and cancellation
		/// travel in the arguments rather than as exceptions.
		/// </summary>
		private void OnremoveCommentOperationCompleted(object arg) {
			if ((this.removeCommentCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.removeCommentCompleted(this, new removeCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getDescendentsReturn")]
		public RemotePageSummary[] getDescendents(string in0, long in1) {
			// Blocking call that sends in0 and the long in1 and waits for an array of page
			// summaries.
			object[] results = this.Invoke("getDescendents", new object[] {
						in0,
						in1});
			// The first result is cast to RemotePageSummary[], the array type the return attribute
			// maps getDescendentsReturn to.
			return ((RemotePageSummary[])(results[0]));
		}
		
		/// <remarks/>
		public void getDescendentsAsync(string in0, long in1) {
			// Forwards with null state; callers needing to correlate results should use the
			// three-argument overload.
			this.getDescendentsAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void getDescendentsAsync(string in0, long in1, object userState) {
			// The getDescendents callback field is filled on first use and reused afterwards.
			if ((this.getDescendentsOperationCompleted == null)) {
				this.getDescendentsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetDescendentsOperationCompleted);
			}
			// Queues getDescendents; the summary array is delivered later through
			// getDescendentsCompleted rather than returned.
			this.InvokeAsync("getDescendents", new object[] {
						in0,
						in1}, this.getDescendentsOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raised on the context that started the call, so a handler attached from a forms thread
		/// can touch controls directly.
		/// </summary>
		private void OngetDescendentsOperationCompleted(object arg) {
			if ((this.getDescendentsCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getDescendentsCompleted(this, new getDescendentsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getAncestorsReturn")]
		public RemotePageSummary[] getAncestors(string in0, long in1) {
			// Same shape as getDescendents: in0 and a long id go out, an array of page summaries
			// comes back.
			object[] results = this.Invoke("getAncestors", new object[] {
						in0,
						in1});
			// The first result is cast to the page summary array named by getAncestorsReturn.
			return ((RemotePageSummary[])(results[0]));
		}
		
		/// <remarks/>
		public void getAncestorsAsync(string in0, long in1) {
			// Passes null as userState to the full overload.
			this.getAncestorsAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void getAncestorsAsync(string in0, long in1, object userState) {
			// Lazily builds the getAncestors completion delegate once per instance.
			if ((this.getAncestorsOperationCompleted == null)) {
				this.getAncestorsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAncestorsOperationCompleted);
			}
			// Starts the request without blocking; the order in0 then in1 must match the
			// operation's parameters.
			this.InvokeAsync("getAncestors", new object[] {
						in0,
						in1}, this.getAncestorsOperationCompleted, userState);
		}
		
		/// <summary>
		/// Forwards completion to getAncestorsCompleted only when a handler exists.
		/// </summary>
		private void OngetAncestorsOperationCompleted(object arg) {
			if ((this.getAncestorsCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getAncestorsCompleted(this, new getAncestorsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("logoutReturn")]
		public bool logout(string in0) {
			// Takes a single argument, so the request array has one element.
			object[] results = this.Invoke("logout", new object[] {
						in0});
			// Unboxes the boolean returned in logoutReturn.
			return ((bool)(results[0]));
		}
		
		/// <remarks/>
		public void logoutAsync(string in0) {
			// Sends null as userState to the two-argument overload.
			this.logoutAsync(in0, null);
		}
		
		/// <remarks/>
		public void logoutAsync(string in0, object userState) {
			// Creates the logout completion delegate on first use.
			if ((this.logoutOperationCompleted == null)) {
				this.logoutOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogoutOperationCompleted);
			}
			// One-element argument array, queued with the shared callback and the caller's state.
			this.InvokeAsync("logout", new object[] {
						in0}, this.logoutOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises logoutCompleted carrying the returned flag, error and state.
		/// </summary>
		private void OnlogoutOperationCompleted(object arg) {
			if ((this.logoutCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.logoutCompleted(this, new logoutCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getUserByKeyReturn")]
		public RemoteConfluenceUser getUserByKey(string in0, string in1) {
			// Both arguments are strings, sent in order in0 then in1; the server's user object is
			// deserialized as RemoteConfluenceUser.
			object[] results = this.Invoke("getUserByKey", new object[] {
						in0,
						in1});
			// Casts the first result to RemoteConfluenceUser as declared for getUserByKeyReturn.
			return ((RemoteConfluenceUser)(results[0]));
		}
		
		/// <remarks/>
		public void getUserByKeyAsync(string in0, string in1) {
			// Null userState forwarded to the full overload.
			this.getUserByKeyAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void getUserByKeyAsync(string in0, string in1, object userState) {
			// The getUserByKey callback is created once and stored for reuse.
			if ((this.getUserByKeyOperationCompleted == null)) {
				this.getUserByKeyOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetUserByKeyOperationCompleted);
			}
			// Queues the lookup; the user arrives through getUserByKeyCompleted.
			this.InvokeAsync("getUserByKey", new object[] {
						in0,
						in1}, this.getUserByKeyOperationCompleted, userState);
		}
		
		/// <summary>
		/// Copies the completion state into typed arguments for getUserByKeyCompleted.
		/// </summary>
		private void OngetUserByKeyOperationCompleted(object arg) {
			if ((this.getUserByKeyCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getUserByKeyCompleted(this, new getUserByKeyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getAttachmentReturn")]
		public RemoteAttachment getAttachment(string in0, long in1, string in2, int in3) {
			// Four values go out in order: string, long, string, int; changing their order would
			// send each to the wrong parameter of the remote operation.
			object[] results = this.Invoke("getAttachment", new object[] {
						in0,
						in1,
						in2,
						in3});
			// Returns the attachment metadata object held in the first result slot.
			return ((RemoteAttachment)(results[0]));
		}
		
		/// <remarks/>
		public void getAttachmentAsync(string in0, long in1, string in2, int in3) {
			// Forwards all four arguments with null state.
			this.getAttachmentAsync(in0, in1, in2, in3, null);
		}
		
		/// <remarks/>
		public void getAttachmentAsync(string in0, long in1, string in2, int in3, object userState) {
			// Lazily creates the getAttachment completion delegate.
			if ((this.getAttachmentOperationCompleted == null)) {
				this.getAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentOperationCompleted);
			}
			// The four-element array mirrors the synchronous call exactly, so both paths send the
			// same message.
			this.InvokeAsync("getAttachment", new object[] {
						in0,
						in1,
						in2,
						in3}, this.getAttachmentOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises getAttachmentCompleted with the raw results for the typed arguments to unpack.
		/// </summary>
		private void OngetAttachmentOperationCompleted(object arg) {
			if ((this.getAttachmentCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getAttachmentCompleted(this, new getAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		public void addUser(string in0, RemoteUser in1, string in2) {
			// The operation returns nothing, so the results array from Invoke is ignored; failures
			// still surface as exceptions thrown here.
			this.Invoke("addUser", new object[] {
						in0,
						in1,
						in2});
		}
		
		/// <remarks/>
		public void addUserAsync(string in0, RemoteUser in1, string in2) {
			// Three-argument form forwards null state to the four-argument overload.
			this.addUserAsync(in0, in1, in2, null);
		}
		
		/// <remarks/>
		public void addUserAsync(string in0, RemoteUser in1, string in2, object userState) {
			// Uses its own callback field, distinct from the one used by the four-argument addUser
			// variant.
			if ((this.addUserOperationCompleted == null)) {
				this.addUserOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUserOperationCompleted);
			}
			// Queued under the name addUser, which binds to the three-parameter overload above.
			this.InvokeAsync("addUser", new object[] {
						in0,
						in1,
						in2}, this.addUserOperationCompleted, userState);
		}
		
		/// <summary>
		/// No return value exists, so only completion status is reported.
		/// </summary>
		private void OnaddUserOperationCompleted(object arg) {
			if ((this.addUserCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Uses plain AsyncCompletedEventArgs with Error, Cancelled and UserState only,
				// since there are no results to carry.
				this.addUserCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[System.Web.Services.WebMethodAttribute(MessageName="addUser1")]
		public void addUser(string in0, RemoteUser in1, string in2, bool in3) {
			// Both overloads share the C# name addUser, so the MessageName attribute registers
			// this one as addUser1, and that registered name, not the method name, is what must be
			// passed to Invoke.
			this.Invoke("addUser1", new object[] {
						in0,
						in1,
						in2,
						in3});
		}
		
		/// <remarks/>
		public void addUser1Async(string in0, RemoteUser in1, string in2, bool in3) {
			// The async pair is named addUser1 to match the message name, avoiding a clash with
			// the three-parameter addUserAsync.
			this.addUser1Async(in0, in1, in2, in3, null);
		}
		
		/// <remarks/>
		public void addUser1Async(string in0, RemoteUser in1, string in2, bool in3, object userState) {
			// Keeps a separate delegate for addUser1 so completions of the two variants raise
			// different events.
			if ((this.addUser1OperationCompleted == null)) {
				this.addUser1OperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddUser1OperationCompleted);
			}
			// The extra boolean in3 is the fourth element; the name addUser1 selects the
			// four-parameter message.
			this.InvokeAsync("addUser1", new object[] {
						in0,
						in1,
						in2,
						in3}, this.addUser1OperationCompleted, userState);
		}
		
		/// <summary>
		/// Reports completion of the four-parameter variant through addUser1Completed.
		/// </summary>
		private void OnaddUser1OperationCompleted(object arg) {
			if ((this.addUser1Completed != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				// Like addUser, nothing is returned, so no results are passed on.
				this.addUser1Completed(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getRelatedLabelsReturn")]
		public RemoteLabel[] getRelatedLabels(string in0, string in1, int in2) {
			// Sends two strings and an int, in that order, and expects a label array back.
			object[] results = this.Invoke("getRelatedLabels", new object[] {
						in0,
						in1,
						in2});
			// Casts the first result to the RemoteLabel array named by getRelatedLabelsReturn.
			return ((RemoteLabel[])(results[0]));
		}
		
		/// <remarks/>
		public void getRelatedLabelsAsync(string in0, string in1, int in2) {
			// Null state forwarded to the full overload.
			this.getRelatedLabelsAsync(in0, in1, in2, null);
		}
		
		/// <remarks/>
		public void getRelatedLabelsAsync(string in0, string in1, int in2, object userState) {
			// Lazily creates the getRelatedLabels callback.
			if ((this.getRelatedLabelsOperationCompleted == null)) {
				this.getRelatedLabelsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetRelatedLabelsOperationCompleted);
			}
			// Queues the three arguments in the same order as the blocking call.
			this.InvokeAsync("getRelatedLabels", new object[] {
						in0,
						in1,
						in2}, this.getRelatedLabelsOperationCompleted, userState);
		}
		
		/// <summary>
		/// Forwards the label results to getRelatedLabelsCompleted when subscribed.
		/// </summary>
		private void OngetRelatedLabelsOperationCompleted(object arg) {
			if ((this.getRelatedLabelsCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getRelatedLabelsCompleted(this, new getRelatedLabelsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getSpacesReturn")]
		public RemoteSpaceSummary[] getSpaces(string in0) {
			// Single argument; the whole space summary list comes back in one response.
			object[] results = this.Invoke("getSpaces", new object[] {
						in0});
			// The first result is the RemoteSpaceSummary array named by getSpacesReturn.
			return ((RemoteSpaceSummary[])(results[0]));
		}
		
		/// <remarks/>
		public void getSpacesAsync(string in0) {
			// Forwards with null state.
			this.getSpacesAsync(in0, null);
		}
		
		/// <remarks/>
		public void getSpacesAsync(string in0, object userState) {
			// Creates the getSpaces callback once per instance.
			if ((this.getSpacesOperationCompleted == null)) {
				this.getSpacesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpacesOperationCompleted);
			}
			// One-element argument array queued with the stored callback.
			this.InvokeAsync("getSpaces", new object[] {
						in0}, this.getSpacesOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises getSpacesCompleted with the summaries or the error.
		/// </summary>
		private void OngetSpacesOperationCompleted(object arg) {
			if ((this.getSpacesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getSpacesCompleted(this, new getSpacesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getSpaceStatusReturn")]
		public string getSpaceStatus(string in0, string in1) {
			// Sends two strings and returns the server's string result unchanged.
			object[] results = this.Invoke("getSpaceStatus", new object[] {
						in0,
						in1});
			// Casts the first result to string as declared for getSpaceStatusReturn.
			return ((string)(results[0]));
		}
		
		/// <remarks/>
		public void getSpaceStatusAsync(string in0, string in1) {
			// Null userState forwarded.
			this.getSpaceStatusAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void getSpaceStatusAsync(string in0, string in1, object userState) {
			// Lazily creates the getSpaceStatus callback.
			if ((this.getSpaceStatusOperationCompleted == null)) {
				this.getSpaceStatusOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetSpaceStatusOperationCompleted);
			}
			// Queues both strings in parameter order.
			this.InvokeAsync("getSpaceStatus", new object[] {
						in0,
						in1}, this.getSpaceStatusOperationCompleted, userState);
		}
		
		/// <summary>
		/// Delivers the status string through getSpaceStatusCompleted.
		/// </summary>
		private void OngetSpaceStatusOperationCompleted(object arg) {
			if ((this.getSpaceStatusCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getSpaceStatusCompleted(this, new getSpaceStatusCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getPagesReturn")]
		public RemotePageSummary[] getPages(string in0, string in1) {
			// Unlike getDescendents and getAncestors, the second argument here is a string, not a
			// long id.
			object[] results = this.Invoke("getPages", new object[] {
						in0,
						in1});
			// Casts to the page summary array named by getPagesReturn.
			return ((RemotePageSummary[])(results[0]));
		}
		
		/// <remarks/>
		public void getPagesAsync(string in0, string in1) {
			// Forwards with null state.
			this.getPagesAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void getPagesAsync(string in0, string in1, object userState) {
			// One delegate per instance for getPages completions.
			if ((this.getPagesOperationCompleted == null)) {
				this.getPagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPagesOperationCompleted);
			}
			// Queues the request; results arrive through getPagesCompleted.
			this.InvokeAsync("getPages", new object[] {
						in0,
						in1}, this.getPagesOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises getPagesCompleted when a handler is attached.
		/// </summary>
		private void OngetPagesOperationCompleted(object arg) {
			if ((this.getPagesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getPagesCompleted(this, new getPagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getPagePermissionsReturn")]
		public RemotePermission[] getPagePermissions(string in0, long in1) {
			// Sends in0 and the long in1 and receives an array of permission objects.
			object[] results = this.Invoke("getPagePermissions", new object[] {
						in0,
						in1});
			// Casts the first result to RemotePermission[].
			return ((RemotePermission[])(results[0]));
		}
		
		/// <remarks/>
		public void getPagePermissionsAsync(string in0, long in1) {
			// Null userState forwarded.
			this.getPagePermissionsAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void getPagePermissionsAsync(string in0, long in1, object userState) {
			// Lazily creates the getPagePermissions callback.
			if ((this.getPagePermissionsOperationCompleted == null)) {
				this.getPagePermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetPagePermissionsOperationCompleted);
			}
			// Queues the two arguments in order.
			this.InvokeAsync("getPagePermissions", new object[] {
						in0,
						in1}, this.getPagePermissionsOperationCompleted, userState);
		}
		
		/// <summary>
		/// Forwards completion to getPagePermissionsCompleted.
		/// </summary>
		private void OngetPagePermissionsOperationCompleted(object arg) {
			if ((this.getPagePermissionsCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getPagePermissionsCompleted(this, new getPagePermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("setContentPermissionsReturn")]
		public bool setContentPermissions(string in0, long in1, string in2, RemoteContentPermission[] in3) {
			// The permission array in3 is sent as one encoded SOAP array inside a single request,
			// together with the long id and the string in2.
			object[] results = this.Invoke("setContentPermissions", new object[] {
						in0,
						in1,
						in2,
						in3});
			// The boolean result comes from setContentPermissionsReturn.
			return ((bool)(results[0]));
		}
		
		/// <remarks/>
		public void setContentPermissionsAsync(string in0, long in1, string in2, RemoteContentPermission[] in3) {
			// Forwards all four arguments with null state.
			this.setContentPermissionsAsync(in0, in1, in2, in3, null);
		}
		
		/// <remarks/>
		public void setContentPermissionsAsync(string in0, long in1, string in2, RemoteContentPermission[] in3, object userState) {
			// Lazily creates the setContentPermissions callback.
			if ((this.setContentPermissionsOperationCompleted == null)) {
				this.setContentPermissionsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsetContentPermissionsOperationCompleted);
			}
			// The same four values in the same order as the blocking call.
			this.InvokeAsync("setContentPermissions", new object[] {
						in0,
						in1,
						in2,
						in3}, this.setContentPermissionsOperationCompleted, userState);
		}
		
		/// <summary>
		/// Reports the outcome through setContentPermissionsCompleted.
		/// </summary>
		private void OnsetContentPermissionsOperationCompleted(object arg) {
			if ((this.setContentPermissionsCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.setContentPermissionsCompleted(this, new setContentPermissionsCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("moveAttachmentReturn")]
		public bool moveAttachment(string in0, long in1, string in2, long in3, string in4) {
			// Five values in alternating types (string, long, string, long, string); the order is
			// fixed by the operation, so the two long ids must not be swapped.
			object[] results = this.Invoke("moveAttachment", new object[] {
						in0,
						in1,
						in2,
						in3,
						in4});
			// Unboxes the boolean carried by moveAttachmentReturn.
			return ((bool)(results[0]));
		}
		
		/// <remarks/>
		public void moveAttachmentAsync(string in0, long in1, string in2, long in3, string in4) {
			// Forwards the five arguments with null state.
			this.moveAttachmentAsync(in0, in1, in2, in3, in4, null);
		}
		
		/// <remarks/>
		public void moveAttachmentAsync(string in0, long in1, string in2, long in3, string in4, object userState) {
			// Lazily creates the moveAttachment callback.
			if ((this.moveAttachmentOperationCompleted == null)) {
				this.moveAttachmentOperationCompleted = new System.Threading.SendOrPostCallback(this.OnmoveAttachmentOperationCompleted);
			}
			// Queues the five-element array in the same order as the blocking call.
			this.InvokeAsync("moveAttachment", new object[] {
						in0,
						in1,
						in2,
						in3,
						in4}, this.moveAttachmentOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises moveAttachmentCompleted with the flag or the error.
		/// </summary>
		private void OnmoveAttachmentOperationCompleted(object arg) {
			if ((this.moveAttachmentCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.moveAttachmentCompleted(this, new moveAttachmentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("editCommentReturn")]
		public RemoteComment editComment(string in0, RemoteComment in1) {
			// Sends the edited comment object and returns the comment object the server sends
			// back.
			object[] results = this.Invoke("editComment", new object[] {
						in0,
						in1});
			// Casts the first result to RemoteComment from editCommentReturn.
			return ((RemoteComment)(results[0]));
		}
		
		/// <remarks/>
		public void editCommentAsync(string in0, RemoteComment in1) {
			// Null state forwarded.
			this.editCommentAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void editCommentAsync(string in0, RemoteComment in1, object userState) {
			// Lazily creates the editComment callback.
			if ((this.editCommentOperationCompleted == null)) {
				this.editCommentOperationCompleted = new System.Threading.SendOrPostCallback(this.OneditCommentOperationCompleted);
			}
			// Queues the edit; the updated comment arrives through editCommentCompleted.
			this.InvokeAsync("editComment", new object[] {
						in0,
						in1}, this.editCommentOperationCompleted, userState);
		}
		
		/// <summary>
		/// Forwards completion when a handler is attached.
		/// </summary>
		private void OneditCommentOperationCompleted(object arg) {
			if ((this.editCommentCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.editCommentCompleted(this, new editCommentCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getTopLevelPagesReturn")]
		public RemotePageSummary[] getTopLevelPages(string in0, string in1) {
			// Two strings in, page summary array out, the same shape as getPages.
			object[] results = this.Invoke("getTopLevelPages", new object[] {
						in0,
						in1});
			// Casts to the array named by getTopLevelPagesReturn.
			return ((RemotePageSummary[])(results[0]));
		}
		
		/// <remarks/>
		public void getTopLevelPagesAsync(string in0, string in1) {
			// Forwards with null state.
			this.getTopLevelPagesAsync(in0, in1, null);
		}
		
		/// <remarks/>
		public void getTopLevelPagesAsync(string in0, string in1, object userState) {
			// Lazily creates the getTopLevelPages callback.
			if ((this.getTopLevelPagesOperationCompleted == null)) {
				this.getTopLevelPagesOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetTopLevelPagesOperationCompleted);
			}
			// Queues both strings in parameter order.
			this.InvokeAsync("getTopLevelPages", new object[] {
						in0,
						in1}, this.getTopLevelPagesOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises getTopLevelPagesCompleted.
		/// </summary>
		private void OngetTopLevelPagesOperationCompleted(object arg) {
			if ((this.getTopLevelPagesCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getTopLevelPagesCompleted(this, new getTopLevelPagesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("getAttachmentDataReturn", DataType="base64Binary")]
		public byte[] getAttachmentData(string in0, long in1, string in2, int in3) {
			// The return attribute declares base64Binary, so the response text is decoded from
			// base64 into bytes, and the whole payload is held in memory as one array.
			object[] results = this.Invoke("getAttachmentData", new object[] {
						in0,
						in1,
						in2,
						in3});
			// The first result is already the decoded byte array.
			return ((byte[])(results[0]));
		}
		
		/// <remarks/>
		public void getAttachmentDataAsync(string in0, long in1, string in2, int in3) {
			// Forwards the four arguments with null state.
			this.getAttachmentDataAsync(in0, in1, in2, in3, null);
		}
		
		/// <remarks/>
		public void getAttachmentDataAsync(string in0, long in1, string in2, int in3, object userState) {
			// Lazily creates the getAttachmentData callback.
			if ((this.getAttachmentDataOperationCompleted == null)) {
				this.getAttachmentDataOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetAttachmentDataOperationCompleted);
			}
			// The same argument order as getAttachment: string, long, string, int.
			this.InvokeAsync("getAttachmentData", new object[] {
						in0,
						in1,
						in2,
						in3}, this.getAttachmentDataOperationCompleted, userState);
		}
		
		/// <summary>
		/// Delivers the byte payload through getAttachmentDataCompleted.
		/// </summary>
		private void OngetAttachmentDataOperationCompleted(object arg) {
			if ((this.getAttachmentDataCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.getAttachmentDataCompleted(this, new getAttachmentDataCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("isWatchingSpaceReturn")]
		public bool isWatchingSpace(string in0, string in1, string in2) {
			// Three strings in; the boolean answer comes back in the first result slot.
			object[] results = this.Invoke("isWatchingSpace", new object[] {
						in0,
						in1,
						in2});
			// Unboxes the flag from isWatchingSpaceReturn.
			return ((bool)(results[0]));
		}
		
		/// <remarks/>
		public void isWatchingSpaceAsync(string in0, string in1, string in2) {
			// Null userState forwarded.
			this.isWatchingSpaceAsync(in0, in1, in2, null);
		}
		
		/// <remarks/>
		public void isWatchingSpaceAsync(string in0, string in1, string in2, object userState) {
			// Lazily creates the isWatchingSpace callback.
			if ((this.isWatchingSpaceOperationCompleted == null)) {
				this.isWatchingSpaceOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisWatchingSpaceOperationCompleted);
			}
			// Queues the three strings in order.
			this.InvokeAsync("isWatchingSpace", new object[] {
						in0,
						in1,
						in2}, this.isWatchingSpaceOperationCompleted, userState);
		}
		
		/// <summary>
		/// Raises isWatchingSpaceCompleted with the flag or the error.
		/// </summary>
		private void OnisWatchingSpaceOperationCompleted(object arg) {
			if ((this.isWatchingSpaceCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.isWatchingSpaceCompleted(this, new isWatchingSpaceCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
		
		/// <remarks/>
		[System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://soap.rpc.confluence.atlassian.com", ResponseNamespace="https://developer.atlassian.com/plugins/servlet/soap-axis1/confluenceservice-v2")]
		[return: System.Xml.Serialization.SoapElementAttribute("isWatchingPageReturn")]
		public bool isWatchingPage(string in0, long in1, string in2) {
			// Like isWatchingSpace, except that the second argument is a long id rather than a
			// string.
			object[] results = this.Invoke("isWatchingPage", new object[] {
						in0,
						in1,
						in2});
			// Unboxes the flag from isWatchingPageReturn.
			return ((bool)(results[0]));
		}
		
		/// <remarks/>
		public void isWatchingPageAsync(string in0, long in1, string in2) {
			// Forwards with null state.
			this.isWatchingPageAsync(in0, in1, in2, null);
		}
		
		/// <remarks/>
		public void isWatchingPageAsync(string in0, long in1, string in2, object userState) {
			// Lazily creates the isWatchingPage callback.
			if ((this.isWatchingPageOperationCompleted == null)) {
				this.isWatchingPageOperationCompleted = new System.Threading.SendOrPostCallback(this.OnisWatchingPageOperationCompleted);
			}
			// Queues string, long and string in parameter order.
			this.InvokeAsync("isWatchingPage", new object[] {
						in0,
						in1,
						in2}, this.isWatchingPageOperationCompleted, userState);
		}
		
		/// <summary>
		/// The last completion handler follows the same pattern: it raises isWatchingPageCompleted
		/// only when a handler is attached.
		/// </summary>
		private void OnisWatchingPageOperationCompleted(object arg) {
			if ((this.isWatchingPageCompleted != null)) {
				System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
				this.isWatchingPageCompleted(this, new isWatchingPageCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
			}
		}
	}
}
