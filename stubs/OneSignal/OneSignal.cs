// Stand-in for Com.OneSignal (not served here): initialisation keeps the handler for opened
// notifications, tags are kept in memory, and Open hands a notification to that handler as the
// push service would when the user opens it (the device's push command).
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public class OneSignal
    {
        public static OneSignal Current { get; } = new OneSignal();

        public delegate void NotificationOpened(OSNotificationOpenedResult result);

        NotificationOpened openedHandler;

        /// <summary>The tags sent and not deleted.</summary>
        public Dictionary<string, string> Tags { get; } = new Dictionary<string, string>();

        public Builder StartInit(string appId)
        {
            return new Builder(this);
        }

        public void SendTag(string key, string value)
        {
            Tags[key] = value;
        }

        public void DeleteTag(string key)
        {
            Tags.Remove(key);
        }

        /// <summary>Opens a notification with the given data and button, as the user would.</summary>
        public void Open(Dictionary<string, object> additionalData, string actionId)
        {
            var result = new OSNotificationOpenedResult
            {
                action = new OSNotificationAction { actionID = actionId },
                notification = new OSNotification { payload = new OSNotificationPayload { additionalData = additionalData } }
            };
            openedHandler?.Invoke(result);
        }

        public class Builder
        {
            readonly OneSignal oneSignal;
            NotificationOpened handler;

            internal Builder(OneSignal oneSignal)
            {
                this.oneSignal = oneSignal;
            }

            public Builder HandleNotificationOpened(NotificationOpened handler)
            {
                this.handler = handler;
                return this;
            }

            public void EndInit()
            {
                oneSignal.openedHandler = handler;
            }
        }
    }
}

namespace Com.OneSignal.Abstractions
{
    public class OSNotificationOpenedResult
    {
        public OSNotificationAction action;
        public OSNotification notification;
    }

    public class OSNotification
    {
        public OSNotificationPayload payload;
    }

    public class OSNotificationPayload
    {
        public Dictionary<string, object> additionalData;
    }

    public class OSNotificationAction
    {
        public string actionID;
    }
}
