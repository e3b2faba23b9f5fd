// Stand-in for the OneSignal Xamarin SDK's abstractions (Com.OneSignal is not served here): the
// push service interface and a received notification.
using System;
using System.Collections.Generic;

namespace Com.OneSignal.Abstractions
{
    public interface IOneSignal
    {
        /// <summary>Tags this device carries for targeting pushes.</summary>
        IReadOnlyDictionary<string, string> Tags { get; }

        void SendTag(string key, string value);

        void DeleteTag(string key);

        /// <summary>Starts the service; received is called for each push that arrives.</summary>
        void Init(string appId, Action<OSNotification> received);

        /// <summary>Called by the platform when a push arrives.</summary>
        void NotificationArrived(OSNotification notification);
    }

    public class OSNotification
    {
        public string NotificationId { get; set; }

        public string Title { get; set; }

        public string Body { get; set; }

        public string BigPicture { get; set; }
    }
}
