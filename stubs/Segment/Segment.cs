// Plain stand-in for the Segment analytics client (called members only): Track records nothing outside the process.
using System.Collections.Generic;
using Segment.Model;

namespace Segment.Model
{
    public class Properties : Dictionary<string, object> { }
    public class Options { public Dictionary<string, object> Context { get; } = new Dictionary<string, object>(); }
}

namespace Segment
{
    public class Client
    {
        public string WriteKey { get; }
        public int Tracked { get; private set; }
        /// <summary>
        /// Takes any write key; Analytics.NET rejects an empty one.
        /// </summary>
        public Client(string writeKey) { WriteKey = writeKey; }
        public void Track(string userId, string eventName, Options options) { Track(userId, eventName, null, options); }
        public void Track(string userId, string eventName, Properties properties, Options options) { Tracked++; }
    }

    public static class Analytics
    {
        public static Client Client { get; private set; }
        public static void Initialize(string writeKey) { Client = new Client(writeKey); }
        public static void Dispose() { Client = null; }
    }
}
