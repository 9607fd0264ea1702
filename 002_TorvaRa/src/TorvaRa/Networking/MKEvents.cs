using System;
using System.Collections.Generic;
using Newtonsoft.Json;

using UnityEngine;

namespace TorvaRa.Networking
{
    using Networking.Events;

    /// <summary>
    /// Holds the last fetched event list. Lookups only see data from the most recent
    /// GetActiveEvents response.
    /// </summary>
    public static class MKEvents
    {
        public delegate void EventsDelegate(List<MKEvent> events);
        /// <summary>
        /// Null until the first fetch completes. After that it is never null unless the server
        /// returns the JSON literal null.
        /// </summary>
        public static List<MKEvent> ServerEvents { get; private set; }

        /// <summary>
        /// Returns events active as of now.  Make sure to set the start dates
        /// and the end dates of events, along with times relative to the client,
        /// in the dashboard.
        /// </summary>
        /// <param name="onComplete">Callback once completed.</param>
        public static void GetActiveEvents(EventsDelegate onComplete)
        {
            GetActiveEvents(new MKRequestActiveEvents(), onComplete);
        }

        /// <summary>
        /// Returns events active now, however it will also return upcoming events up to lookAheadHours
        /// away from starting.  Make sure events that "upcoming" are intended to be active on the server.
        /// </summary>
        /// <param name="lookAheadHours">How many hours away to look for upcoming events.</param>
        /// <param name="onComplete">Callback once completed.</param>
        public static void GetActiveEvents(int lookAheadHours, EventsDelegate onComplete)
        {
            GetActiveEvents(new MKRequestActiveEvents() { lookAheadHours = lookAheadHours }, onComplete);
        }

        private static void GetActiveEvents(MKRequestActiveEvents request, EventsDelegate onComplete)
        {
            MKNet.SendPostRequest("events", null, request, response => 
            {
                // The list is replaced before the error check, so a failed fetch clears previously
                // loaded events instead of keeping them.
                ServerEvents = new List<MKEvent>();
                if (response.IsError) {
                    MKNetLog.Error("Error obtaining active event data: " + response.error, MKNetLogSettings.Instance.Events);
                } else {
                    ServerEvents = JsonConvert.DeserializeObject<List<MKEvent>>(response.json, MKNet.jsonSettings);
                }

                // onComplete is required and is called on both success and failure; a failure
                // passes an empty list.
                onComplete(ServerEvents);
            });
        }

        /// <summary>
        /// Try to get the first event on the list of server events for the event specified.
        /// </summary>
        /// <param name="name">Name of the event to retrieve.</param>
        /// <returns>The first MKEvent on the ServerEvent list with the specified name
        /// or null if it can't be found.</returns>
        public static MKEvent TryGetFirstEvent(string name)
        {
            if (ServerEvents != null)
            {
                foreach (MKEvent evt in ServerEvents)
                {
                    // Names may repeat, for example the same event in several time windows. This
                    // returns only the first in server order.
                    if (evt.name == name)
                    {
                        return evt;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Try to get all events on the server events list having the specified name.
        /// </summary>
        /// <param name="name">The name of the event(s) to retrieve.</param>
        /// <returns></returns>
        public static List<MKEvent> TryGetEvents(string name)
        {
            // Always returns a list that can be empty but is never null, so callers can iterate
            // without checking.
            List<MKEvent> events = new List<MKEvent>();
            if (ServerEvents != null)
            {
                foreach (MKEvent evt in ServerEvents)
                {
                    if (evt.name == name) events.Add(evt);
                }
            }

            return events;
        }

        /// <summary>
        /// Gets a specific event by id.
        /// </summary>
        /// <param name="eventId"></param>
        /// <returns></returns>
        public static MKEvent TryGetEvent(int eventId)
        {
            if (ServerEvents != null)
            {
                foreach (MKEvent evt in ServerEvents)
                {
                    if (evt.id == eventId) return evt;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the time from event start until now, in TimeSpan format.
        /// </summary>
        /// <param name="evt">The event.</param>
        /// <returns></returns>
        public static TimeSpan GetTimeSinceStart(this MKEvent evt)
        {
            // Events flagged isLocalTime store start as a client-relative time and are compared to
            // synced local time; others use server UTC. A start in the future gives a negative
            // span.
            if (evt.isLocalTime) return MKNetTime.SyncedLocalTime - evt.start;
            else return MKNetTime.GetServerUTCNow() - evt.start;
        }

        /// <summary>
        /// Returns time remaining for event.  Will return a TimeSpan of zero if the
        /// event has already ended.
        /// </summary>
        /// <param name="evt">Event to check for time remaining</param>
        /// <returns>The TimeSpan remaining.</returns>
        public static TimeSpan GetTimeRemaining(this MKEvent evt)
        {
            // A null event gives zero. There is no clamp, so an event that has ended returns a
            // negative span, not zero.
            if (evt == null) return new TimeSpan();

            if (evt.isLocalTime) return evt.end - MKNetTime.SyncedLocalTime;
            else return evt.end - MKNetTime.GetServerUTCNow();
        }
    }
}
