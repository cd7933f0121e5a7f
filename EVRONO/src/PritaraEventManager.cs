using System;
using System.Collections.Generic;

namespace VelriBex
{
    /// <summary>
    /// The application-wide event hub. A handler registered with HandleEvent for an event type is
    /// called, in the order of registration, for every payload of that type passed to FireEvent.
    /// </summary>
    public sealed class PritaraEventManager
    {
        /// <summary>
        /// The single instance.
        /// </summary>
        private static readonly PritaraEventManager Instance = new PritaraEventManager();

        /// <summary>
        /// Handlers by event type; each list holds Action&lt;T&gt; delegates for its type T.
        /// </summary>
        private readonly Dictionary<Type, List<Delegate>> handlers = new Dictionary<Type, List<Delegate>>();

        /// <summary>
        /// Guards the handler lists.
        /// </summary>
        private readonly object handlersLock = new object();

        /// <summary>
        /// Prevents a default instance of the PritaraEventManager class from being created.
        /// </summary>
        private PritaraEventManager()
        {
        }

        /// <summary>
        /// Gets the single event manager.
        /// </summary>
        /// <returns>The event manager.</returns>
        public static PritaraEventManager GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Registers a handler for the events of type T.
        /// </summary>
        /// <typeparam name="T">The event type.</typeparam>
        /// <param name="handler">Called with each payload of type T that is fired.</param>
        public void HandleEvent<T>(Action<T> handler) where T : IPritaraEvent
        {
            lock (this.handlersLock)
            {
                List<Delegate> list;
                if (!this.handlers.TryGetValue(typeof(T), out list))
                {
                    list = new List<Delegate>();
                    this.handlers.Add(typeof(T), list);
                }

                list.Add(handler);
            }
        }

        /// <summary>
        /// Delivers a payload to every handler registered for type T. The handlers run on the
        /// caller's thread; a handler registered while the event is delivered is called from the
        /// next event on.
        /// </summary>
        /// <typeparam name="T">The event type.</typeparam>
        /// <param name="payload">The event payload.</param>
        public void FireEvent<T>(T payload) where T : IPritaraEvent
        {
            Delegate[] toCall;
            lock (this.handlersLock)
            {
                List<Delegate> list;
                if (!this.handlers.TryGetValue(typeof(T), out list))
                {
                    return;
                }

                toCall = list.ToArray();
            }

            foreach (Delegate handler in toCall)
            {
                ((Action<T>)handler)(payload);
            }
        }
    }
}
