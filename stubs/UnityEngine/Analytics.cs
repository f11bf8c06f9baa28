// Stand-in for Unity Analytics (UnityEngine.Analytics.Analytics.CustomEvent): the events are kept in a
// list that a test or the launcher can read; nothing is sent.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>One custom event: its name and a copy of the data it was sent with (empty if none).</summary>
        public sealed class Event
        {
            public string Name;
            public Dictionary<string, object> Data;
        }

        /// <summary>Every custom event sent, in order.</summary>
        public static readonly List<Event> Events = new List<Event>();

        public static void CustomEvent(string customEventName)
        {
            Events.Add(new Event { Name = customEventName, Data = new Dictionary<string, object>() });
        }

        public static void CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            Events.Add(new Event { Name = customEventName, Data = new Dictionary<string, object>(eventData) });
        }
    }
}
