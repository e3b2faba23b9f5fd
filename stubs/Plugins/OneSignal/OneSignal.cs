// Stand-in for the OneSignal Xamarin SDK's entry point (Com.OneSignal is not served here): keeps
// this device's tags in memory and hands arriving pushes to the handler given to Init.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public static class OneSignal
    {
        static OneSignalImplementation current = new OneSignalImplementation();

        public static IOneSignal Current
        {
            get { return current; }
        }

        /// <summary>Back to a service never started: no tags, no handler.</summary>
        public static void Reset()
        {
            current = new OneSignalImplementation();
        }
    }

    class OneSignalImplementation : IOneSignal
    {
        readonly Dictionary<string, string> tags = new Dictionary<string, string>();
        Action<OSNotification> received;

        public IReadOnlyDictionary<string, string> Tags
        {
            get
            {
                lock (tags)
                    return new ReadOnlyDictionary<string, string>(new Dictionary<string, string>(tags));
            }
        }

        public void SendTag(string key, string value)
        {
            lock (tags)
                tags[key] = value;
        }

        public void DeleteTag(string key)
        {
            lock (tags)
                tags.Remove(key);
        }

        // The app id names the sender account; with one in-memory service there is nothing to pick.
        public void Init(string appId, Action<OSNotification> received)
        {
            this.received = received;
        }

        public void NotificationArrived(OSNotification notification)
        {
            received?.Invoke(notification);
        }
    }
}
