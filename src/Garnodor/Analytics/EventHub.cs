/*
 * Keeps a process-wide table from event name to a list of parameterless callbacks; code registers
 * callbacks under a name, and TriggerEvent runs that name's list in registration order.
 */
using System;
using System.Collections.Generic;

namespace Garnodor.Analytics
{
    /// <summary>
    /// Calls the listeners registered under an event's name when that event is triggered.
    /// </summary>
    public class EventHub
    {
        private static EventHub instance;

        private readonly Dictionary<string, List<Action>> listeners = new Dictionary<string, List<Action>>();

        public static EventHub GetInstance()
        {
            return instance ?? (instance = new EventHub());
        }

        public void RegisterListener(string eventName, Action listener)
        {
            if (!listeners.ContainsKey(eventName))
            {
                listeners[eventName] = new List<Action>();
            }
            // The same listener added twice is kept twice and runs twice per trigger.
            listeners[eventName].Add(listener);
        }

        public void UnregisterListener(string eventName, Action listener)
        {
            if (listeners.ContainsKey(eventName))
            {
                // List.Remove drops only the first matching entry; an emptied list stays in the
                // table.
                listeners[eventName].Remove(listener);
            }
        }

        public void TriggerEvent(EventData eventData)
        {
            if (listeners.ContainsKey(eventData.Name))
            {
                // Iterates a copy, so a listener that registers or unregisters during the call
                // changes only later triggers.
                foreach (Action listener in listeners[eventData.Name].ToArray())
                {
                    listener();
                }
            }
        }
    }

    public class EventData
    {
        public string Name;
        public object Data;

        public EventData(string name, object data = null)
        {
            Name = name;
            Data = data;
        }
    }
}
