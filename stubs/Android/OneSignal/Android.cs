// Stand-in for the OneSignal Android SDK (Com.OneSignal.Android): the extender service a head declares to
// see each push before it is shown, and what it is handed. The phone stand-in (PhoneHost.Push) calls it.
namespace Com.OneSignal.Android
{
    public abstract class NotificationExtenderService : global::Android.App.IntentService
    {
        /// <summary>True means the head displayed the notification itself (OneSignal shows nothing).</summary>
        protected abstract bool OnNotificationProcessing(OSNotificationReceivedResult p0);

        internal bool Process(OSNotificationReceivedResult result) => OnNotificationProcessing(result);
    }

    public class OSNotificationReceivedResult
    {
        internal OSNotificationReceivedResult(bool isAppInFocus, OSNotificationPayload payload)
        {
            IsAppInFocus = isAppInFocus;
            Payload = payload;
        }

        public bool IsAppInFocus { get; }

        public OSNotificationPayload Payload { get; }
    }

    public class OSNotificationPayload
    {
        internal OSNotificationPayload()
        {
        }

        public string NotificationID { get; internal set; }
        public string Title { get; internal set; }
        public string Body { get; internal set; }
        public string BigPicture { get; internal set; }
    }
}
