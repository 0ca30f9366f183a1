/*
 * Scopes an event subscription to this object's lifetime: the constructor adapts a curried F#
 * handler into an EventHandler and subscribes it, and Dispose unsubscribes it.
 */
using System;
using Microsoft.FSharp.Control;

namespace PELVALIN.FlashService
{
    [Serializable]
    public class UsingEvent<T> : IDisposable
    {
        internal IEvent<EventHandler<T>, T> SourceEvent;
        /// <summary>
        /// Kept so Dispose removes this exact delegate; a newly built wrapper would have another
        /// target and not match.
        /// </summary>
        internal EventHandler<T> SubscribedHandler;

        /// <summary>
        /// Subscribes handler to sourceEvent until Dispose.
        /// </summary>
        public UsingEvent(IEvent<EventHandler<T>, T> sourceEvent, Microsoft.FSharp.Core.FSharpFunc<object, Microsoft.FSharp.Core.FSharpFunc<T, Microsoft.FSharp.Core.Unit>> handler)
        {
            SourceEvent = sourceEvent;
            SubscribedHandler = new EventHandler<T>(new Computations.EventAdapters.HandlerAdapter<T>(handler).Invoke);
            SourceEvent.AddHandler(SubscribedHandler);
        }

        /// <summary>
        /// Both Dispose paths share one unsubscribe.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            SourceEvent.RemoveHandler(SubscribedHandler);
        }
    }
}
