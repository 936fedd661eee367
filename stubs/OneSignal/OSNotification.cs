// Stands in for OneSignal's OSNotification: a received push as SGNotification hands it on (payload.additionalData).
using System.Collections.Generic;

public class OSNotification
{
    public OSNotificationPayload payload = new OSNotificationPayload();
}

public class OSNotificationPayload
{
    public Dictionary<string, object> additionalData = new Dictionary<string, object>();
}
