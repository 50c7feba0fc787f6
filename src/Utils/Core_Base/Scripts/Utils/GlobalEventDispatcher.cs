using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

namespace Core
{
	/// <summary>	Global event dispatcher. </summary>
	public class GlobalEventDispatcher : MonoBehaviour
	{
		// ====================================================================
		// Data
		// ====================================================================

		/// <summary>	The event handlers. </summary>
		private static Dictionary<string, List<IEventHandler>> eventHandlers = new Dictionary<string, List<IEventHandler>>();

		/// <summary>	The non purgeable event handlers. </summary>
		private static HashSet<IEventHandler> nonPurgeableEventHandlers = new HashSet<IEventHandler>();
		

		// ====================================================================
		// Public methods
		// ====================================================================

		/// <summary>	Subscribes. </summary>
		/// <exception cref="ArgumentException">		Thrown when the argument is invalid. </exception>
		/// <exception cref="ArgumentNullException">	Thrown when the argument is invalid. </exception>
		/// <param name="eventType">	Type of the event. </param>
		/// <param name="eventHandler">	Handler for the event. </param>
		/// <param name="purgeable">	(Optional) true to purgeable. </param>
		public static void Subscribe(string eventType, IEventHandler eventHandler, bool purgeable = true)
		{
			if (string.IsNullOrEmpty(eventType))
			{
				throw new ArgumentException("eventType cannot be empty");
			}

			if (eventHandler == null)
			{
				throw new ArgumentNullException("eventHandler cannot be null");
			}

			if (eventHandlers.ContainsKey(eventType))
			{
				if (eventHandlers[eventType].Contains(eventHandler))
				{
					// The same handler may subscribe to several event types, but only once per
					// type.
					throw new ArgumentException("eventHandler registering for event multiple times");
				}
			}
			else
			{
				eventHandlers.Add(eventType, new List<IEventHandler>());
			}

			eventHandlers[eventType].Add(eventHandler);

			// The non-purgeable flag belongs to the handler, not the event type. Once set, the
			// handler survives purges for every type it is subscribed to, and a later purgeable
			// subscription does not clear the flag.
			if (!purgeable && !nonPurgeableEventHandlers.Contains(eventHandler))
			{
				nonPurgeableEventHandlers.Add(eventHandler);
			}
		}

		/// <summary>	Unsubscribes. </summary>
		/// <param name="eventType">	Type of the event. </param>
		/// <param name="eventHandler">	Handler for the event. </param>
		public static void Unsubscribe(string eventType, IEventHandler eventHandler)
		{
			// A null eventType throws from the dictionary lookup.
			if (eventHandlers.ContainsKey(eventType))
			{
				eventHandlers[eventType].Remove(eventHandler);
				if (eventHandlers[eventType].Count == 0)
				{
					eventHandlers.Remove(eventType);
				}
				// The non-purgeable flag is dropped only when the handler is subscribed to no type
				// at all.
				if (!eventHandlers.Values.Any(list => list.Contains(eventHandler)))
				{
					nonPurgeableEventHandlers.Remove(eventHandler);
				}
			}
		}

		/// <summary>	Dispatches an event. </summary>
		/// <param name="eventType">	Type of the event. </param>
		/// <param name="eventData">	Information describing the event. </param>
		public static void DispatchEvent(string eventType, object eventData = null)
		{
			if (eventHandlers.ContainsKey(eventType))
			{
				// Iterating over a copy lets handlers subscribe or unsubscribe during dispatch. A
				// handler removed mid-dispatch still receives this event.
				var list = new List<IEventHandler>(eventHandlers[eventType]);
				foreach (IEventHandler handler in list)
				{
					handler.HandleEvent(eventType, eventData);
				}
			}
		}

		/// <summary>	Purge event handlers. </summary>
		/// <param name="forcePurgeAll">	(Optional) true to force purge all. </param>
		public static void PurgeEventHandlers(bool forcePurgeAll = false)
		{
			if (forcePurgeAll)
			{
				eventHandlers.Clear();
				nonPurgeableEventHandlers.Clear();
			}
			else
			{
				// Empty types are collected and removed after the loop because a dictionary cannot
				// be changed while it is enumerated.
				var eventTypesPurged = new List<string>();
				foreach (var entry in eventHandlers)
				{
					entry.Value.RemoveAll(entry2 => !nonPurgeableEventHandlers.Contains(entry2));
					if (entry.Value.Count == 0)
					{
						eventTypesPurged.Add(entry.Key);
					}
				}
				foreach (var eventType in eventTypesPurged)
				{
					eventHandlers.Remove(eventType);
				}
			}
		}

		/// <summary>	Dumps the event handlers. </summary>
		public static void DumpEventHandlers()
		{
			var eventHandlerNames = new List<string>();

			foreach (var entry in eventHandlers)
			{
				eventHandlerNames.Clear();
				entry.Value.ForEach(entry2 => eventHandlerNames.Add(entry2.GetType().Name));
				Debug.Log(string.Format("{0}: {1}", entry.Key, string.Join(", ", eventHandlerNames.ToArray()) + "\n"));
			}
		}

	}
}
