namespace AlroLio.Kernel.Common.Messaging {
    /// <summary>
    /// This is an event delegate. Whenever an event is sent out using the event channel,
    /// any class that has registered a delegate will get called.
    /// </summary>
    public delegate void EventDelegate(EventID eventId, object sender, EventComponentArgs args);
}
