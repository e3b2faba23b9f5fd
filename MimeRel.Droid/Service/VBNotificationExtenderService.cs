/*
 * Stores push notifications that arrive while the app is in the background, so they can be listed
 * later. The notification ID keeps the same notification from being stored twice. Notifications
 * that arrive while the app is in focus are not stored here.
 */
using System;
using Android.App;
using Android.Content;
using MimeRel.Data.Model;

namespace MimeRel.Droid.Service
{      
    [Service(Permission = "android.permission.BIND_JOB_SERVICE", Exported = false)]
    [IntentFilter(new[] { "com.onesignal.NotificationExtender" })]
    public sealed class  VBNotificationExtenderService : Com.OneSignal.Android.NotificationExtenderService
    {        
        override protected void OnHandleIntent(Intent intent)
        {
            // deshabilitado
        }
        
        protected override bool OnNotificationProcessing(Com.OneSignal.Android.OSNotificationReceivedResult notification)
        {
            if(!notification.IsAppInFocus){
                // guardar porque llego una notificación con la app en background
                if( App.Database.GetMessage(notification.Payload.NotificationID) == null){
                    // The message is stored as not yet opened, stamped with the device's local
                    // time on arrival.
                    VBNotifMessage message = new VBNotifMessage()
                    {
                        DeliveredDate = DateTime.Now,
                        Title = notification.Payload.Title,
                        Message = notification.Payload.Body,
                        NotificationId = notification.Payload.NotificationID,
                        Opened = false,
                        ImageURL = notification.Payload.BigPicture,
                    };
                    App.Database.SaveNotification(message);
                    message.DownloadImage();
                }                
            }
            // Returning false keeps the library's normal display of the notification; this handler
            // only records it.
            return false;
        }
    }
}
