namespace AlroLio.Kernel.Common.Messaging {
	/// <summary>
	/// The event channel is a method by which processes can specify that they 
	/// want to receive a certain type of event. These are also called events, 
	/// and are referred to here as Event Messages.
	/// </summary>
	public interface IEventService {
		/// <summary>
		/// This method registers an interest in a particular type of event with 
		/// the event channel. An event has an event type, and an event type ID. 
		/// The delegate methods are simply methods that are to be called when an 
		/// event message is placed in the event channel.
		/// </summary>
		/// <param name="eventID">The ID of the event to subscribe to.</param>
		/// <param name="owner">The owner of the event.</param>
		/// <param name="eventDelegate">Object that tells what to do whenever the event arrives.</param>
		/// <returns>True if the registration was successful.</returns>
		bool Subscribe(EventID eventID, object owner, EventDelegate eventDelegate);
		
		/// <summary>
		/// This function removes an event type from the event channel's list of accepted events.
		/// </summary>
		/// <param name="eventID">The ID of the event to remove from the list of accepted events.</param>
		/// <param name="owner">The owner of the event type.</param>
		/// <returns>True if the removal succeeded.</returns>
		bool Unsubscribe(EventID eventID, object owner);

		/// <summary>
		/// This method places an event in the event message list. The event must be
		/// created before this call.
		/// </summary>
		/// <param name="eventID">The ID of the event to post.</param>
		/// <param name="sender">The sender of the event.</param>
		/// <param name="args">Parameters attached to the event.</param>
		/// <returns>True if the event message posting succeeds.</returns>
		bool PostEvent(EventID eventID, object sender, EventComponentArgs args);
	}
}
