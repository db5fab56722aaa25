using System;
using System.Collections.Generic;

namespace AgentManager.BLL.EventAggregator
{
    /// <summary>
    /// One shared instance hands each message to the handlers subscribed to its type.
    /// </summary>
    public class EventAggregator
    {
        private static readonly EventAggregator _instance = new EventAggregator();
        private readonly Dictionary<Type, List<Delegate>> _handlers = new Dictionary<Type, List<Delegate>>();

        public static EventAggregator GetInstance()
        {
            return _instance;
        }

        public void Subscribe<T>(Action<T> handler)
        {
            lock (_handlers)
            {
                if (!_handlers.ContainsKey(typeof(T)))
                    _handlers[typeof(T)] = new List<Delegate>();
                _handlers[typeof(T)].Add(handler);
            }
        }

        public void SendMessage<T>(T message)
        {
            Delegate[] handlers;
            lock (_handlers)
            {
                // Handlers match the exact static type T, so a message sent as a derived type does
                // not reach handlers of its base type.
                if (!_handlers.ContainsKey(typeof(T)))
                    return;
                // The copy lets handlers run outside the lock and subscribe during dispatch
                // without changing the array being walked.
                handlers = _handlers[typeof(T)].ToArray();
            }

            // An exception from a handler skips the handlers after it.
            foreach (Action<T> handler in handlers)
                handler(message);
        }
    }
}
