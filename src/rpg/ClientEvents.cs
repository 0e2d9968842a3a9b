/*
 * Queues named events for string-named subscribers. SendEvent only stores data as pending, and
 * each PopEvents call first copies all pending events into the queue of every subscriber
 * registered for their names, then runs the caller's handler over its own queue and empties it.
 * All state is static.
 */
using System;
using System.Collections.Generic;

using pellavel;
using rpg.game;

namespace rpg
{
	public static class ClientEvents
	{
		const int MAX_EVENTS = 32;

		class Event
		{
			public string name;
			public object data;
		}

		// subscribers
		static Dictionary<string, Dictionary<string, List<Event>>> m_subscribers =
			new Dictionary<string,Dictionary<string,List<Event>>>();
		// popped events
		static Dictionary<string, List<List<Event>>> m_events = new Dictionary<string, List<List<Event>>>();
		// fired events
		static Dictionary<string, List<object>> m_newEvents = new Dictionary<string, List<object>>();

		/// <summary>
		/// 订阅事件
		/// </summary>
		/// <param name="subscriber"></param>
		/// <param name="events"></param>
		public static void Subscribe(string subscriber, params string[] events) {
			if (string.IsNullOrEmpty(subscriber) || events == null || events.Length == 0)
				return;

			Dictionary<string, List<Event>> list;
			if (!m_subscribers.TryGetValue(subscriber, out list)) {
				list = new Dictionary<string, List<Event>>(4);
				m_subscribers.Add(subscriber, list);
			}
			foreach (var ev in events) {
				if (string.IsNullOrEmpty(ev)) continue;

				// A repeated subscription to the same name is ignored, so one send never reaches a
				// subscriber twice.
				if (list.ContainsKey(ev))
					continue;

				List<Event> cache = new List<Event>(4);
				list.Add(ev, cache);

				List<List<Event>> subscriberQueues;
				if (!m_events.TryGetValue(ev, out subscriberQueues)) {
					subscriberQueues = new List<List<Event>>(4);
					m_events.Add(ev, subscriberQueues);
				}
				// The same list object sits in both maps, so events that ProcessNewEvents appends
				// through m_events appear in this subscriber's entry.
				subscriberQueues.Add(cache);
			}
		}

		/// <summary>
		/// 发送事件
		/// </summary>
		public static void SendEvent(string eventName, object data) {
			if (string.IsNullOrEmpty(eventName)) return;

			List<object> list;
			if (!m_newEvents.TryGetValue(eventName, out list)) {
				list = new List<object>(4);
				m_newEvents.Add(eventName, list);
			}
			// Nothing is delivered yet; the data, which may be null, waits until the next
			// PopEvents call from any subscriber.
			list.Add(data);
		}

		/// <summary>
		/// 弹出事件
		/// </summary>
		public static void PopEvents(string subscriber, string eventName, EventHandler handler) {
			if (string.IsNullOrEmpty(eventName)) return;

			// Distributes pending events of every name, not just eventName, so a subscriber added
			// after SendEvent but before this point still receives them.
			ProcessNewEvents();

			Dictionary<string, List<Event>> subscribedEvents;
			if (!m_subscribers.TryGetValue(subscriber, out subscribedEvents))
				return;

			List<Event> list;
			if (!subscribedEvents.TryGetValue(eventName, out list)) return;

			foreach (var e in list) {
				// A throwing handler is logged and the remaining events still run; the queue is
				// cleared afterwards either way.
				try {
					handler(e.data);
				} catch (Exception ex) {
					LOG.ExceptionF(ex, "ClientEvents.PopEvent: subscriber={0} eventName={1}",
						subscriber, eventName);
				}
			}
			list.Clear();
		}

		public static void ClearEvents() {
			// Subscriptions are dropped too, so subscribers must call Subscribe again.
			m_subscribers.Clear();
			m_events.Clear();
			m_newEvents.Clear();
		}

		static void ProcessNewEvents() {
			foreach (var kv in m_newEvents) {
				string eventName = kv.Key;
				List<List<Event>> subs;
				// Events sent before anyone subscribes to that name are discarded here.
				if (!m_events.TryGetValue(eventName, out subs))
					continue;
				foreach (var e in kv.Value) {
					Event newEvent = new Event();
					newEvent.name = eventName;
					newEvent.data = e;
					foreach (var list in subs) {
						list.Add(newEvent);
					}
				}
			}
			m_newEvents.Clear();
		}

		public delegate void EventHandler(object EventData);
	}
}
