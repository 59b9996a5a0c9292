/*
 * Event hub keyed by name. Each name maps to one combined multicast delegate:
 * RegisterEventListener grows it, RemoveEventListener shrinks it, and FireEvent invokes whatever
 * is stored at that moment. Firing a name with no listeners does nothing.
 */
using System;
using System.Collections.Generic;

namespace Ixdelin.Event
{
    /// <summary>
    /// 按名字分发事件。FireEvent 调用的是触发那一刻的监听者快照,
    /// 所以监听者可以在回调里移除自己(或别人),本次触发不受影响。
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<string, Action<EventData>> Listeners =
            new Dictionary<string, Action<EventData>>();

        public static void RegisterEventListener(string eventName, Action<EventData> listener)
        {
            Listeners.TryGetValue(eventName, out var current);
            // A missing entry yields null, and null plus a listener is just that listener.
            // Registering the same listener twice adds it twice, so it runs twice per fire.
            Listeners[eventName] = current + listener;
        }

        public static void RemoveEventListener(string eventName, Action<EventData> listener)
        {
            if (!Listeners.TryGetValue(eventName, out var current))
            {
                return;
            }

            // Removes only the last matching occurrence; a listener that was never added leaves
            // the delegate unchanged.
            current -= listener;
            if (current == null)
            {
                // The key is dropped once empty, so FireEvent then finds nothing.
                Listeners.Remove(eventName);
            }
            else
            {
                Listeners[eventName] = current;
            }
        }

        public static void FireEvent(string eventName, EventData data = null)
        {
            // 委托是不可变的,取出的就是此刻的快照
            if (Listeners.TryGetValue(eventName, out var snapshot))
            {
                // An exception thrown by one listener stops the remaining listeners for this fire.
                snapshot(data);
            }
        }
    }
}
