/*
 * Base class that holds one local push notification id and message. Subclasses set the data,
 * schedule the notification, cancel it, and save or restore the id as a string.
 */
using Assets.Plugins.Common;
using System;

namespace Assets.Plugins.TimeEvents
{
    class NotificationBase
    {
        string _notificationId;
        string _notificationMsg;
        protected void SetNotificationData(string id, string msg)
        {
            _notificationId = id;
            _notificationMsg = msg;
        }
        protected void PushNotification(TimeSpan time)
        {
            // The notification is scheduled only when both the id and the message are non-empty;
            // otherwise nothing happens.
            if (!string.IsNullOrEmpty(_notificationMsg) && !string.IsNullOrEmpty(_notificationId))
            {
                // The delay is passed in whole seconds, with any fraction dropped.
                UnityApi.ShowLocalPush(_notificationMsg, _notificationId, (int)time.TotalSeconds);
            }
        }
        protected void CancelNotification()
        {
            // Cancelling clears the id, so a second cancel does nothing.
            if (_notificationId != null)
            {
                UnityApi.CancelLocalPush(_notificationId);
                _notificationId = null;
            }
        }
        protected string GetNotificationSerializationData()
        {
            // A stored id is written with a leading colon, and no id gives an empty string.
            return (_notificationId == null) ? string.Empty : ":" + _notificationId;
        }
        protected void SetNotificationSerializationData(string data)
        {
            // A null or empty string leaves no id; any other string is stored exactly as passed.
            _notificationId = null;
            if (!string.IsNullOrEmpty(data))
            {
                _notificationId = data;
            }
        }
    }
}
