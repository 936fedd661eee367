// Stands in for DalriVex.Center's SGNotification (push and local notifications): no push service, so no ids
// arrive and OnNotificationReceived is raised only by a Receive call (a test's, or the host's typed push); schedules are logged.
using System;
using UnityEngine;

namespace DalriVex.Center
{
    public static class SGNotification
    {
        public static event Action<OSNotification> OnNotificationReceived;

        // Test and host hook: delivers a push as the service would; like the engine's message call, a handler's exception is logged.
        public static void Receive(OSNotification notification)
        {
            try
            {
                if (OnNotificationReceived != null)
                    OnNotificationReceived(notification);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static void IdsAvailable(Action<string, string> callback)
        {
            Debug.Log("[SGNotification] no push service: ids not available");
        }

        public static void UpdateNotification(string id, string message, TimeSpan delay, int repeatInterval)
        {
            Debug.LogFormat("[SGNotification] {0} at {1:u}: {2} (repeat {3})", id, DateTime.UtcNow + delay, message, repeatInterval);
        }
    }
}
