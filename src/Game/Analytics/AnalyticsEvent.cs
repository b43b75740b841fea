using System.Collections.Generic;

namespace Game.Analytics
{
    /// <summary>
    /// Base of the analytics events: each event keeps its parameters in dict, and ToDict refreshes
    /// it from the event's fields before it is sent.
    /// </summary>
    public abstract class AnalyticsEvent
    {
        protected Dictionary<string, object> dict;

        public abstract Dictionary<string, object> ToDict();
    }
}
