/*
 * Queues game events and delivers them in batches to handlers registered either by receiver ID or
 * by event type. An event that has both reaches both groups. Handlers hold their subscribers
 * through weak references, so a subscriber that has been collected is skipped and later pruned
 * rather than kept alive. Subscribe and unsubscribe calls are only queued as actions. They run at
 * the start of SendAllEvents and after each delivered event, so a handler list never changes while
 * it is being iterated. Two event lists are swapped on each send, so events raised by handlers
 * wait for the next SendAllEvents call.
 */
using System;
using System.Collections.Generic;

using System.Runtime.Serialization;

using pellavel;
using pellavel.extension;

namespace rpg.game
{
	public static class GameEvents 
	{
		/// <summary>
		/// Handler lists keyed by event type. Subscribe keeps at most one handler per subscriber
		/// object in each list.
		/// </summary>
		static Dictionary<QHEventType, List<WeakHandlerBase> > m_eventSubscribers = new Dictionary<QHEventType, List<WeakHandlerBase> >();
        static Dictionary<string, List<WeakHandlerBase> > m_receiverSubscribers = new Dictionary<string, List<WeakHandlerBase> >();
		static List< Action > m_actions = new List< Action >();		//	Actions containing subscribe\unsubscribe events. Can't call this during send event iterating, just add to list here and do it later
		/// <summary>
		/// Double buffer. m_events collects new events, and m_events2 holds the batch being
		/// delivered, or is empty. SendAllEvents swaps them.
		/// </summary>
		static List< Event > m_events = new List< Event >();
		static List< Event > m_events2 = new List< Event >();
		/// <summary>
		/// Set while a batch is being delivered, so a nested SendAllEvents call from a handler
		/// returns at once.
		/// </summary>
		static bool m_onEventsSending;

		static public void SendEvent (Event e)
		{
			if (null != e) {
				m_events.Add (e);
			}
		}

		static public void SendEvent (string receiver, QHEventType eventType, object eventData = null)
		{
			// Event type 0 counts as invalid, and such events are dropped without a log. The
			// receiver is not checked here; a null receiver just skips receiver delivery.
			if (0 != eventType) {
				m_events.Add (new Event (receiver, eventType, eventData));
			}
		}

		static public void SubscribeForReceiver < T > (string receiverID, T receiver, EventHandler < T > handler)
		{
			if (String.IsNullOrEmpty (receiverID)) {
				LOG.ErrorF ("SubscribeForReceiver: empty receiverID. type={0}", typeof(T).FullName);
			} else {
				// The subscription takes effect at the next DoActions, so it also covers events
				// queued before the next SendAllEvents call.
				m_actions.Add (delegate() {
					Subscribe ( receiverID, receiver, handler, m_receiverSubscribers);
				});
			}

		}

		static public void SubscribeForEvent < T > (QHEventType eventType, T receiver, EventHandler < T > handler)
		{
			if (0 == eventType) {
				LOG.ErrorF ("SubscribeForEvent: invalid event type. type={0}", typeof(T).FullName);
			} else {
				m_actions.Add (delegate() {
					Subscribe ( eventType, receiver, handler, m_eventSubscribers);
				});
			}
		}

		static public void SubscribeForEvent < T > (QHEventType[] eventTypes, T receiver, EventHandler < T > handler)
		{
			// A null array is ignored. Each element goes through the single-type overload, so zero
			// entries are logged and skipped individually.
			if (null == eventTypes) {
				return;
			}
			foreach ( var eventType in eventTypes) {
				SubscribeForEvent(eventType, receiver, handler);
			}
		}

		static public void UnsubscribeReceiver (string receiverID, object receiver)
		{
			if (string.IsNullOrEmpty (receiverID)) {
				LOG.ErrorF ("UnsubscribeReceiver: empty receiverID. type={0}", receiver.GetType ().FullName);
			} else {
				m_actions.Add (delegate() {
					Unsubscribe (receiver, m_receiverSubscribers, receiverID);
				});
			}
		}
		
		static public void UnsubscribeEvent (QHEventType eventType, object receiver)
		{
			if (0 == eventType) {
				LOG.ErrorF ("UnsubscribeEvent: invalid event type. type={0}", receiver.GetType ().FullName);
			} else {
				m_actions.Add (delegate() {
					Unsubscribe (receiver, m_eventSubscribers, eventType);
				});
			}
		}

		static public void Unsubscribe (object receiver)
		{
			if (null == receiver) {
				LOG.Error ("Unsubscribe: receiver == null");
			} else {
				// Queued like the other changes, it removes the receiver from every key in both
				// maps.
				m_actions.Add (delegate() {
					Unsubscribe (receiver, m_eventSubscribers);
					Unsubscribe (receiver, m_receiverSubscribers);
				});
			}
		}

        static public void SendAllEvents()
        {
            if (m_onEventsSending) {
                return;
            }

            m_onEventsSending = true;

            // Example: events A and B are queued in m_events. After the swap, the local list holds
            // A and B, and m_events is the empty spare. Any event a handler sends now lands there
            // for the next call.
            var events = m_events;
            // swap event buffers, during send events you can use SendEvent function to send new events and that events will be added to new event buffer and will be send in next frame
            m_events = m_events2;
            m_events2 = events;

            // Pending changes are applied before the first event, so handlers registered since the
            // last call receive this batch.
            DoActions();

            //	Send events
            foreach ( var e in events) {
                SendEvent(e, m_receiverSubscribers, e.receiver);
                SendEvent(e, m_eventSubscribers, e.eventType);

                // Changes a handler makes take effect before the next event in the same batch.
                DoActions();
            }

            // The delivered list becomes the empty spare buffer for the next swap.
            events.Clear();

            m_onEventsSending = false;
        }

		/// <summary>
		/// Delivery only prunes the keys it visits; this prunes every key in both maps.
		/// </summary>
		static public void RemoveDeadSubscribers ()
		{
			RemoveDeadSubscribers (m_receiverSubscribers);
			RemoveDeadSubscribers (m_eventSubscribers);
		}

		/// <summary>
		/// Also drops pending subscription actions and undelivered events.
		/// </summary>
		static public void Clear ()
		{
			m_receiverSubscribers.Clear ();
			m_eventSubscribers.Clear ();
			m_actions.Clear ();
			m_events.Clear ();
            m_events2.Clear();
		}
		
		static void DoActions ()
		{
			if (m_actions.Count > 0) {
				foreach ( var a in m_actions) {
					a ();
				}
				m_actions.Clear ();
			}
		}

		/// <summary>
		/// Walks each list backwards so that RemoveAt does not shift entries not yet checked.
		/// Emptied lists stay in the dictionary.
		/// </summary>
		static void Unsubscribe < ID > (object receiver, Dictionary < ID, List< WeakHandlerBase > > eventSubscribers)
		{
			foreach ( var subscriber in eventSubscribers) {
				var delegates = subscriber.Value;
				for (var i = delegates.Count - 1; i >= 0; --i) {
					var d = delegates [i];
					if (d.Is(receiver)) {
						delegates.RemoveAt (i);
					}
				}
			}
		}
		
		static void Unsubscribe < ID > (object receiver, Dictionary < ID, List< WeakHandlerBase > > eventSubscribers, ID forKey)
		{
			List< WeakHandlerBase > handlers;
			if (!eventSubscribers.TryGetValue (forKey, out handlers)) {
				return;
			}
			
			for (var i = handlers.Count - 1; i >= 0; --i) {
				var h = handlers [i];
				if (h.Is(receiver)) {
					handlers.RemoveAt (i);
				}
			}
		}

		/// <summary>
		/// The list for an ID is created on first use. A second subscription by the same object for
		/// the same ID is logged and ignored, so its first handler stays in force.
		/// </summary>
		static void Subscribe < T, ID > (ID id, T receiver, EventHandler < T > handler, Dictionary < ID, List< WeakHandlerBase > > subscribers)
		{
			List< WeakHandlerBase > handlers;
			if (!subscribers.TryGetValue (id, out handlers)) {
				handlers = new List< WeakHandlerBase >();
				subscribers.Add (id, handlers);
			}
			
			foreach ( var h in handlers) {
				if (h.Is(receiver)) {
					LOG.Error ("handler ", receiver, " has already subscribed for id ", id);
					return;
				}
			}
			
			handlers.Add (new WeakHandler < T > (receiver, handler) );
		}

		static void SendEvent < ID > (Event e, Dictionary < ID, List< WeakHandlerBase > > subscribers, ID forKey)
		{
			// An event without a receiver stops here for the receiver map.
			if (null == forKey) {
				return;
			}

			List< WeakHandlerBase > handlers;
			if (!subscribers.TryGetValue (forKey, out handlers)) {
				return;
			}

			// Dead entries are only flagged during the foreach, because a List cannot be modified
			// while enumerated. A second backward pass removes them.
			bool haveDeadSubscribers = false;
			foreach ( var handler in handlers) {
				var handlerTarget = handler.target;
				if (handlerTarget.IsNull()) {
					haveDeadSubscribers = true;
				} else {
					// An exception from one handler is logged, and the remaining handlers still
					// run.
					try {
						handler.Fire (e);
					} catch (Exception ex) {
						LOG.ExceptionF (ex, "GameEvents.SendEvent: eventName={0}", e.eventType);
					}
				}
			}

			if (!haveDeadSubscribers) {
				return;
			}

			for (var i = handlers.Count - 1; i >= 0; --i) {
				var handler = handlers [i];
				if (handler.target.IsNull()) {
					handlers.RemoveAt (i);
				}
			}
		}

		static void RemoveDeadSubscribers < ID > (Dictionary < ID, List< WeakHandlerBase > > subscribers) 
		{
			foreach ( var subscriber in subscribers) {
				var delegates = subscriber.Value;
				for (var i = delegates.Count - 1; i >= 0; --i) {
					var d = delegates [i];
					if (d.target.IsNull()) {
						delegates.RemoveAt (i);
					}
				}
			}
		}

		/// <summary>
		/// The handler gets the subscriber, read from the weak reference at fire time, as its typed
		/// first argument.
		/// </summary>
		public delegate void EventHandler < T > (T me, IEvent e);

		/// <summary>
		/// Type-erased base, so handlers for different subscriber types can share one list.
		/// </summary>
		abstract class WeakHandlerBase
		{
			public abstract object target{ get; }
			public abstract void Fire (IEvent e);
			public abstract bool Is (object o);
		}
		
		class WeakHandler < T > : WeakHandlerBase
		{
			public WeakHandler (T subscriber, EventHandler < T > handler)
			{
				// Only the subscriber is held weakly. The delegate is held strongly, so a closure
				// over the subscriber, or an instance method of it, keeps it reachable.
				m_subscriber = new WeakReference (subscriber);
				m_handler = handler;
			}
			
			public override object target{ 
				get {
					return m_subscriber.Target;
				}
			}
			public override bool Is (object o)
			{
				// Both sides are typed object, so this compares references.
				return m_subscriber.Target == o;
			}
			public override void Fire (IEvent e)
			{
				m_handler ( (T)m_subscriber.Target, e);
			}

			private WeakReference m_subscriber;
			private EventHandler < T > m_handler;
		}

		/// <summary>
		/// Event data is set only by the constructor. The three properties are the data contract
		/// members.
		/// </summary>
		[DataContract]
		public class Event : IEvent
	{
		public Event (string receiver, QHEventType eventType, object data)
		{
            this.receiver = receiver;
			this.eventType = eventType;
			this.data = data;
		}

		[DataMember]
		public QHEventType eventType { get; private set; }

		[DataMember]
		public string receiver { get; private set; }

		[DataMember]
		public object data { get; private set; }

		public string asString{
			get {
				return data is string ? (string)data : String.Empty;
			}
		}

		public bool asBool{
			get {
				return data is bool ? (bool)data : false;
			}
		}

		public int asInt{
			get {
				return GetAsInt ();
			}
		}

		public float asFloat {
			get {
				return GetAsFloat ();
			}
		}

		/// <summary>
		/// A direct type match wins. For an enum T, the integer from asInt is unboxed as T, which
		/// needs the enum's underlying type to be int. Anything else gives default(T).
		/// </summary>
		public T As <T>()
		{
			if (data is T) {
				return (T)data;
			}

			if (typeof(T).IsEnum) {
				return (T)(object)asInt;
			}

			return default(T);
		}

		/// <summary>
		/// Named parameters exist only when data is an EventParams. Otherwise this reports false
		/// with default(T).
		/// </summary>
		public bool Get <T> (string paramName, out T param)
		{
			if (data is EventParams) {
				return ( (EventParams)data).Get (paramName, out param);
			}
			
			param = default(T);
			return false;
		}
		
		public T Get <T> (string paramName, T _default)
		{
			return data is EventParams ? ( (EventParams)data).Get (paramName, _default) : _default;
		}
		
		/// <summary>
		/// The result is whatever Serializer.GetSerializedParam writes for data.
		/// </summary>
		private int GetAsInt ()
		{
			int i;
			Serializer.GetSerializedParam (data, out i);
			return i;
		}
		
		private float GetAsFloat ()
		{
			float f;
			Serializer.GetSerializedParam (data, out f);
			return f;
		}
	}

	}

}
