/*
 * Holds one notification as a SQLite row and raises property-change events so bound views refresh.
 * Each setter returns early when the value is unchanged, comparing strings ordinally, so repeated
 * assignments raise no events. DisplayTime is computed from DeliveredDate rather than stored.
 * DownloadImage fetches the image at ImageURL, records the returned file name in ImageLocalName
 * and saves the record; DeleteImage removes that file from the local images folder and clears the
 * name.
 */
using System;
using SQLite;
using System.IO;
using MimeRel.Data.Api;
using System.Globalization;

namespace MimeRel.Data.Model
{
    public class VBNotifMessage : BaseViewModel
    {
        int localId;
        /// <summary>
        /// SQLite assigns this key when the row is inserted.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int LocalId
        {
            get { return localId; }
            set
            {
                if (localId == value)
                    return;
                localId = value;
                OnPropertyChanged("LocalId");
            }
        }
        string notificationId;
        public string NotificationId
        {
            get { return notificationId; }
            set
            {
                if (String.Equals(notificationId, value, StringComparison.Ordinal))
                    return;
                notificationId = value;
                OnPropertyChanged("NotificationId");
            }
        }
        string title;
        public string Title
        {
            get { return title; }
            set
            {
                if (String.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                OnPropertyChanged("Title");
            }
        }
        string subtitle;
        public string Subtitle
        {
            get { return subtitle; }
            set
            {
                if (String.Equals(subtitle, value, StringComparison.Ordinal))
                    return;
                subtitle = value;
                OnPropertyChanged("Subtitle");
            }
        }
        string message;
        public string Message
        {
            get { return message; }
            set
            {
                if (String.Equals(message, value, StringComparison.Ordinal))
                    return;
                message = value;
                OnPropertyChanged("Message");
            }
        }
        DateTime deliveredDate;
        public DateTime DeliveredDate
        {
            get { return deliveredDate; }
            set
            {
                if (DateTime.Equals(deliveredDate, value))
                    return;
                deliveredDate = value;
                // DisplayTime has no setter of its own, so its change is raised here so that time
                // labels bound to it update with the date.
                OnPropertyChanged("DisplayTime");
                OnPropertyChanged("DeliveredDate");
            }

        }
        string imageURL;
        public string ImageURL
        {
            get { return imageURL; }
            set
            {
                if (String.Equals(imageURL, value, StringComparison.Ordinal))
                    return;
                imageURL = value;
                OnPropertyChanged("ImageURL");
            }
        }
        string imageLocalName;
        public string ImageLocalName
        {
            get { return imageLocalName; }
            set
            {
                if (String.Equals(imageLocalName, value, StringComparison.Ordinal))
                    return;
                imageLocalName = value;
                OnPropertyChanged("ImageLocalName");
            }
        }
        bool opened;
        public bool Opened
        {
            get { return opened; }
            set
            {
                if (opened == value)
                    return;
                opened = value;
                OnPropertyChanged("Opened");
            }

        }
        public String DisplayTime
        {
            get
            {
                // Only the calendar dates are compared, against the device's local current date. A
                // delivery earlier today shows as "HH:mm", and one from any other day also shows
                // the day and abbreviated month.
                if (DeliveredDate.Date == DateTime.Now.Date)
                {
                    return DeliveredDate.ToString("HH:mm",CultureInfo.InvariantCulture);
                }

                // No culture is passed here, so the month abbreviation follows the current
                // culture, unlike the invariant branch above.
                return DeliveredDate.ToString("dd-MMM HH:mm");
            }
        }
        public void DownloadImage()
        {
            DownloadImage(null);
        }
        /// <summary>
        /// The handler may be null. It receives true after a successful download or when there is
        /// no URL, and false when the error listener fires.
        /// </summary>
        public void DownloadImage(Action<bool> CompletionHandler)
        {
            if (!String.IsNullOrEmpty(ImageURL))
            {
                // A new GUID string is passed as the file name for each call, so repeated
                // downloads do not reuse a name.
                ApiHelper.Instance.DownloadImage(ImageURL, Guid.NewGuid().ToString(), new TelrevioApi.ApiResultListener<string>((String result) => {
                    ImageLocalName = result;
                    // Saving here stores the new local file name with the record.
                    App.Database.SaveNotification(this);
                    if (CompletionHandler != null)
                        CompletionHandler(true);
                }), new ApiHelper.ErrorListener(() => {
                    if (CompletionHandler != null)
                        CompletionHandler(false);
                }));
            }
            else
            {
                // With no URL there is nothing to fetch, and the handler reports this as success.
                if (CompletionHandler != null)
                    CompletionHandler(true);
            }
        }
        public void DeleteImage()
        {
            if(!String.IsNullOrEmpty(ImageLocalName))
            {
                // Images are looked up in an "images" folder under the local application data
                // directory.
                var imageLocation = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "images");
                var filePath = Path.Combine(imageLocation, ImageLocalName);
                if (File.Exists(filePath))
                    File.Delete(filePath);
                // The name is cleared even when the file was already missing. The record is not
                // saved here, so the caller must save it to persist the cleared name.
                ImageLocalName = null;
                
            }
        }
    }
}
