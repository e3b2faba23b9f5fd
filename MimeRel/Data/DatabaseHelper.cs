/*
 * Keeps the app's local data in one SQLite database through sqlite-net, stored as "ZendeMex.db3"
 * in the PCLStorage local folder, and creates every table in the constructor. Most methods run
 * inside one static lock that all instances share, so calls from several threads reach the
 * connection one at a time. Settings are stored as one SettingField row per name, and the
 * properties read and write these rows. Lists received as a whole, such as route sheet, catering,
 * phones and travel steps, replace their table completely. A trip is held either as ordered
 * TravelStep rows or as an OVTravel with its outbound and return parts, and GetTravelEndTime picks
 * between them using TravelNumber.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MimeRel.Data.Model;
using PCLStorage;
using SQLite;

namespace MimeRel.Data
{
    public class DatabaseHelper
    {
        readonly SQLiteConnection database;
        /// <summary>
        /// Static, so every DatabaseHelper built over the same file takes the same lock. Monitor
        /// locks are reentrant, so a method holding it can call another locking method, as
        /// SaveNotification does with GetMessage.
        /// </summary>
        static object locker = new object();

        public DatabaseHelper()
        {
            var sqliteFilename = "ZendeMex.db3";

            try
            {
                IFolder folder = PCLStorage.FileSystem.Current.LocalStorage;
                string pathToDatabase = PortablePath.Combine(folder.Path, sqliteFilename);

                database = new SQLiteConnection(pathToDatabase);

                // sqlite-net's CreateTable creates a table only when it is missing, so running
                // this on every start keeps existing rows.
                database.CreateTable<User>();
                database.CreateTable<QrCode>();
                database.CreateTable<SettingField>();
                database.CreateTable<TravelStep>();
                database.CreateTable <ItemHojaRuta>();
                database.CreateTable <CateringInfo>();
                database.CreateTable<UsefulPhone>();
                database.CreateTable<VBNotifMessage>();
                database.CreateTable<OVTravel>();
                database.CreateTable<OVTravelStep>();
                database.CreateTable<Ida>();
                database.CreateTable<Vuelta>();
                database.CreateTable<DNICode>();
                database.CreateTable<NewRow>();
                database.CreateTable<NewsSended>();
            }
            catch (Exception e)
            {
                // The stack trace goes to the console and the exception is rethrown, so a failed
                // open or table creation makes the constructor fail.
                Console.Write(e.StackTrace);
                throw e;
            }
        }

        public IEnumerable<QrCode> GetQrCodes()
        {
            lock (locker)
            {
                // Sorted newest scan first. ToList runs the query while the lock is held, so the
                // caller never reads from the connection after the lock is released.
                return (from i in database.Table<QrCode>() select i).Select(i => i).OrderByDescending(x => x.FechaHoraEscaneo).ToList();
            }
        }

        public QrCode GetQrCode(string nroBoleto)
        {
            lock (locker)
            {
                // The null and empty checks mean a null or empty nroBoleto never matches any row,
                // so the result is null.
                return database.Table<QrCode>().Where(x => x.NroBoleto != null && x.NroBoleto != string.Empty && x.NroBoleto == nroBoleto).FirstOrDefault();
            }
        }

        public QrCode GetQrForDNI(string dni)
        {
            lock (locker)
            {
                return database.Table<QrCode>().Where(x => x.DNI != null && x.DNI != string.Empty && x.DNI == dni).FirstOrDefault();
            }
        }

        public QrCode GetQrCodeToValidate()
        {
            lock (locker)
            {
                // Returns one QR code with WasProcessed false, or null. There is no ordering, so
                // when several are pending SQLite decides which one comes back.
                return database.Table<QrCode>().Where(x => x.WasProcessed == false).FirstOrDefault();
            }
        }

        public DNICode GetDNICode(string dni)
        {
            lock (locker)
            {
                return database.Table<DNICode>().Where(x => x.dni == dni).FirstOrDefault();
            }
        }

        public int SaveItem(DNICode item)
        {
            lock (locker)
            {
                // A non-zero ID marks a row already stored. That row is updated and its ID
                // returned.
                if (item.ID!= 0)
                {
                    database.Update(item);
                    return item.ID;
                }
                else
                {
                    // sqlite-net's Insert returns the number of rows added, not the new key, so
                    // this branch returns 1 on success.
                    return database.Insert(item);
                }
            }
        }

        public int DeleteDNICode(int id)
        {
            lock (locker)
            {
                // Deletes by primary key and returns the number of rows removed, 0 when no row has
                // that id.
                return database.Delete<DNICode>(id);
            }
        }

        public int SaveItem(QrCode item)
        {
            lock (locker)
            {
                if (item.ID != 0)
                {
                    database.Update(item);
                    return item.ID;
                }
                else
                {
                    return database.Insert(item);
                }
            }
        }

        public int DeleteQrCode(int id)
        {
            lock (locker)
            {
                return database.Delete<QrCode>(id);
            }
        }

        public void SaveHojaRuta(ItemHojaRuta[] items)
        {
            lock (locker)
            {
                // Clears the table and then inserts the new set. An empty array leaves the route
                // sheet empty.
                database.DeleteAll<ItemHojaRuta>();
                database.InsertAll(items);
            }
        }

        public List<ItemHojaRuta> GetHojaRuta()
        {
            lock (locker)
            {
                // The rows are loaded first and then ordered in memory by IdButacaNum.
                return (from i in database.Table<ItemHojaRuta>().ToList() select i).OrderBy(arg => arg.IdButacaNum).ToList();
            }
        }

        public void SaveCatering(CateringInfo[] items)
        {
            lock (locker)
            {
                database.DeleteAll<CateringInfo>();
                database.InsertAll(items);
            }
        }

        public List<CateringInfo> GetCatering()
        {
            lock (locker)
            {
                return (from i in database.Table<CateringInfo>().ToList() select i).OrderBy(arg => arg.Timestamp).ToList();
            }
        }

        public void SavePhones(UsefulPhone[] items)
        {
            lock (locker)
            {
                database.DeleteAll<UsefulPhone>();
                database.InsertAll(items);
            }
        }

        public List<UsefulPhone> GetPhones()
        {
            lock (locker)
            {
                return (from i in database.Table<UsefulPhone>().ToList() select i).OrderBy(arg => arg.Name).ToList();
            }
        }

        public void SaveNotification(VBNotifMessage notif)
        {
            lock (locker)
            {
                // The lookup takes the lock again, which works because the lock is reentrant.
                // NotificationId is the matching key, so a message received twice updates its
                // existing row.
                var message = GetMessage(notif.NotificationId);
                if (message != null)
                {
                    // The incoming object gets the stored row's LocalId, so Update changes that
                    // row instead of missing it.
                    notif.LocalId = message.LocalId;
                    database.Update(notif);
                }
                else
                {
                    database.Insert(notif);
                }
            }
        }

        public VBNotifMessage GetMessage(string notificationId)
        {
            lock (locker)
            {
                return database.Table<VBNotifMessage>().Where(x => x.NotificationId == notificationId).FirstOrDefault();
            }
        }

        public List<VBNotifMessage> GetNotifMessages()
        {
            lock (locker)
            {
                return (from i in database.Table<VBNotifMessage>().ToList() select i).OrderByDescending(arg => arg.DeliveredDate).ToList();
            }
        }

        public int GetUnreadedMessages()
        {
            lock (locker)
            {
                // The count runs in SQL over messages whose Opened flag is false.
                return database.Table<VBNotifMessage>().Where(x => x.Opened == false).Count();
            }
        }

        public void SaveTravel(TravelStep[] steps)
        {
            lock (locker)
            {
                database.DeleteAll<TravelStep>();
                database.InsertAll(steps);
            }
        }

        public List<TravelStep> GetTravelSteps()
        {
            lock (locker)
            {
                return database.Table<TravelStep>().OrderBy(x => x.Order).ToList();
            }
        }

        public DateTime GetTravelEndTime()
        {
            // A travel number starting with "OV" means the trip was saved through SaveOVTravel,
            // and its end time comes from that record. If no OVTravel row exists, travel is null.
            if (TravelNumber.StartsWith("OV", StringComparison.Ordinal))
            {
                var travel = GetOVTravel();
                return travel.EndTime;
            }
            var steps = GetTravelSteps();
            return GetTravelEndTime(this.TravelDate, steps);
        }

        public DateTime GetTravelEndTime(DateTime? travelDate, List<TravelStep> steps)
        {
            if (steps.Count > 0)
            {
                // Starts from today's midnight when no travel date is stored. The travel date
                // setter keeps only the date, so the running time also starts at midnight in that
                // case.
                DateTime lastHour = DateTime.Today;

                if (travelDate != null)
                {
                    lastHour = travelDate.Value;
                }

                foreach (var step in steps)
                {
                    // Each step is placed on the date of the running time, not on the first day,
                    // so once a step rolls over to the next day, later steps stay on that day.
                    string lastDate = lastHour.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    string stepString = step.Hour; // ej: "15:55"

                    if (stepString.Length < 8)
                    {
                        // A value like "15:55" becomes "15:55:00". An 8-character value is left as
                        // it is, and any other shape makes ParseExact throw a FormatException.
                        stepString += ":00"; //agrego los segundos, para que coincida con el patron 
                    }
                    DateTime stepDateTime = DateTime.ParseExact($"{lastDate} {stepString}", "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    // A step earlier than the running time is taken to cross midnight. Example
                    // starting at midnight of day D: "22:30" gives D 22:30, which is not earlier,
                    // so it is kept. "01:15" then gives D 01:15, which is earlier than D 22:30, so
                    // it becomes D+1 01:15.
                    if (stepDateTime < lastHour)
                    {
                        lastHour = stepDateTime.AddDays(1);

                    }
                    else
                    {
                        lastHour = stepDateTime;
                    }
                }

                return lastHour;
            }

            // With no steps, yesterday's date is returned, so the end time is already in the past.
            return DateTime.Today.AddDays(-1); //la fecha de ayer
        }

        private void ClearNotifsMessages()
        {
            // Keeps the 15 newest messages by DeliveredDate and selects the rest for deletion.
            // GetNotifMessages takes and releases the lock itself before this method locks again.
            var messages = GetNotifMessages().Skip(15);

            lock (locker)
            {
                foreach (var message in messages)
                {
                    // Each message's image is deleted before its row, so removed messages don't
                    // leave their images behind.
                    message.DeleteImage();
                    database.Delete(message);
                }
            }
        }

        public void Logout()
        {
            // Logout does not delete the User row, other settings, phones, OVTravelStep, Ida and
            // Vuelta rows, or the 15 newest notifications.
            ClearNotifsMessages();

            lock (locker)
            {
                database.DeleteAll<TravelStep>();
                database.DeleteAll<OVTravel>();
                database.DeleteAll<ItemHojaRuta>();
                database.DeleteAll<CateringInfo>();
                database.DeleteAll<QrCode>();
                database.DeleteAll<DNICode>();

                // Setting these properties writes their SettingField rows. The empty travel number
                // also removes the "travelNumber" tag through OneSignal.
                TravelNumber = "";
                TravelDate = null;
            }
        }

        public bool IsAutoRefreshEnabled
        {
            get
            {
                var field = GetSettingField(SettingField.Names.AutoRefreshEnabled);
                // A missing row counts as enabled.
                return field == null || field.BoolValue;
            }
            set
            {
                // SaveSettingField always overwrites StringValue, so saving only the flag also
                // clears that row's string.
                SaveSettingField(SettingField.Names.AutoRefreshEnabled, null, null, value);
            }
        }

        public int AutoRefreshFrequency
        {
            get
            {
                var field = GetSettingField(SettingField.Names.AutoRefreshFrequency);
                if (field == null)
                {
                    // Used while no frequency has been saved.
                    return 15;
                }
                return field.IntValue;
            }
            set
            {
                SaveSettingField(SettingField.Names.AutoRefreshFrequency, null, value);
            }
        }

        public DateTime LastUse
        {
            get
            {
                var field = GetSettingField(SettingField.Names.LastUse);
                if (field != null && field.StringValue != null)
                {
                    return DateTime.ParseExact(field.StringValue, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                }
                // With no stored value, the current time is returned, so a first read reports the
                // app as just used.
                return DateTime.Now;
            }
            set
            {
                // Written with the invariant culture the getter reads it back with.
                SaveSettingField(SettingField.Names.LastUse, value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Identificador del viaje
        /// </summary>
        public string TravelNumber
        {
            get
            {
                // A missing row gives "". A row whose StringValue is null returns null.
                var field = GetSettingField(SettingField.Names.TravelNumber);
                if (field == null)
                {
                    return "";
                }
                return field.StringValue;
            }
            set
            {
                SaveSettingField(SettingField.Names.TravelNumber, value);
                if (!string.IsNullOrEmpty(value))
                {
                    // The travel number is also set as the device's "travelNumber" tag in
                    // OneSignal. A null or empty value removes the tag.
                    Com.OneSignal.OneSignal.Current.SendTag("travelNumber", value);
                }
                else
                {
                    Com.OneSignal.OneSignal.Current.DeleteTag("travelNumber");
                }
            }
        }

        public string HelpVideoUrl
        {
            get
            {
                var field = GetSettingField(SettingField.Names.HelpVideoUrl);
                if (field == null)
                {
                    return "";
                }
                return field.StringValue;
            }
            set
            {
                SaveSettingField(SettingField.Names.HelpVideoUrl, value);
            }
        }


        /// <summary>
        /// Fecha del travel
        /// </summary>
        public DateTime? TravelDate
        {
            get
            {
                var field = GetSettingField(SettingField.Names.TravelDate);
                if (field != null && field.StringValue != null)
                {
                    // Only the date is stored, so the value read back is always at midnight.
                    return DateTime.ParseExact(field.StringValue, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                }
                return null;
            }
            set
            {
                string stringValue = null;
                if (value != null)
                {
                    stringValue = value.Value.ToString("yyyy-MM-dd");
                }
                SaveSettingField(SettingField.Names.TravelDate, stringValue);
            }
        }

        SettingField GetSettingField(string name)
        {
            lock (locker)
            {
                return database.Table<SettingField>().Where(x => x.Name == name).FirstOrDefault();
            }
        }

        /// <summary>
        /// Finds or creates the row for name. StringValue is always overwritten, with null when not
        /// passed, while IntValue and BoolValue change only when a value is given.
        /// </summary>
        void SaveSettingField(string name, string stringValue = null, int? intValue = null, bool? booleanValue = null, DateTime? dateTimeValue = null)
        {
            lock (locker)
            {
                var field = database.Table<SettingField>().Where(x => x.Name == name).FirstOrDefault();

                if (field == null)
                {
                    field = new SettingField() { Name = name };
                    // A new row is inserted before its values are set, so the Update below always
                    // has a stored row to change.
                    database.Insert(field);
                }
                field.StringValue = stringValue;
                if (intValue != null)
                {
                    field.IntValue = intValue.Value;
                }
                if (booleanValue != null)
                {
                    field.BoolValue = booleanValue.Value;
                }
                database.Update(field);
            }
        }

        public void SaveOVTravel(OVTravel travel)
        {
            lock (locker)
            {
                // Saving an OV trip first removes any earlier trip of either kind, including
                // regular TravelStep rows.
                database.DeleteAll<OVTravel>();
                database.DeleteAll<TravelStep>();
                database.DeleteAll<OVTravelStep>();
                database.DeleteAll<Ida>();
                database.DeleteAll<Vuelta>();
                database.Insert(travel);
                database.Insert(travel.Ida);
                // Outbound stops are numbered from 1, and return stops continue the same count.
                // With 3 outbound and 2 return stops, Order runs 1–3 and then 4–5, so an
                // unfiltered GetOVTravelSteps lists outbound before return. The passed step
                // objects are changed in place.
                int order = 1;
                foreach (var step in travel.ListParadasIda)
                {
                    step.Order = order;
                    step.StepType = OVTravelStep.Type.Ida;
                    order++;
                }
                database.InsertAll(travel.ListParadasIda);
                // The return part and its stops are stored only when IdaVuelta is "S".
                if(travel.IdaVuelta == "S")
                {
                    database.Insert(travel.Vuelta);
                    foreach (var step in travel.ListParadasVuelta)
                    {
                        step.Order = order;
                        step.StepType = OVTravelStep.Type.Vuelta;
                        order++;
                    }
                    database.InsertAll(travel.ListParadasVuelta);                    
                }
                
            }
        }

        public List<OVTravelStep> GetOVTravelSteps(string type = null)
        {
            lock (locker)
            {
                // A null type returns every stop of both legs, ordered by Order.
                if (type != null)
                {
                    return database.Table<OVTravelStep>().Where(x => x.StepType == type).OrderBy(x => x.Order).ToList();
                }
                return database.Table<OVTravelStep>()
                    .OrderBy(x => x.Order).ToList();
            }
        }

        public OVTravel GetOVTravel()
        {
            lock (locker)
            {
                // Returns null when no OV trip is stored. Otherwise the first Ida row and the
                // outbound stops are attached to it.
                OVTravel travel = database.Table<OVTravel>().FirstOrDefault();

                if (travel != null)
                {
                    travel.Ida = database.Table<Ida>().FirstOrDefault();
                    travel.ListParadasIda = GetOVTravelSteps(OVTravelStep.Type.Ida);
                }

                if(travel != null && travel.IdaVuelta == "S")
                {
                    // The return part and its stops are loaded only for trips whose IdaVuelta is
                    // "S", matching how SaveOVTravel stored them.
                    travel.Vuelta = database.Table<Vuelta>().FirstOrDefault();
                    if (travel != null)
                    {
                        travel.ListParadasVuelta = GetOVTravelSteps(OVTravelStep.Type.Vuelta);
                    }
                }
                
                return travel;
            }
        }

        public int SaveUser(User user)
        {
            lock (locker)
            {
                // Only one user is kept, and his password only when he asked to be remembered.
                database.DeleteAll<User>();
                if (!user.Remember)
                    user.Password = null;
                return database.InsertOrReplace(user);
            }
        }

        public User GetUser()
        {
            lock (locker)
            {
                return database.Table<User>().FirstOrDefault();
            }
        }

        public List<NewRow> GetNewRows(string usuario, string viaje, string dominio)
        {
            lock (locker)
            {
                // All three of user, trip and domain must match. sqlite-net turns these Equals
                // calls into SQL equality tests.
                return database.Table<NewRow>().Where(n => n.Usuario.Equals(usuario) && n.Viaje.Equals(viaje) && n.Dominio.Equals(dominio)).ToList();
            }

        }

        public int SaveNewRow(NewRow newRow)
        {
            lock (locker)
            {
                // A non-zero Id is treated as an existing row to update, and zero as a new row to
                // insert.
                if (newRow.Id != 0)
                {
                    database.Update(newRow);
                }
                else
                {
                    database.Insert(newRow);
                }
                // SQLite-net does nothing on Commit when no transaction has been started.
                database.Commit();
                return newRow.Id;
            }
        }

        public int DeleteNewRow(int id)
        {
            lock (locker)
            {
                return database.Delete<NewRow>(id);
            }
        }

        public int DeleteNews(string usuario, string viaje, string dominio)
        {
            lock (locker)
            {
                // Deletes every NewRow with this user, trip and domain in one SQL delete, and
                // returns how many were removed.
                return database.Table<NewRow>().Delete(n => n.Usuario.Equals(usuario) && n.Viaje.Equals(viaje) && n.Dominio.Equals(dominio));
            }
        }

        public int SaveNewsSended(NewsSended newsSended)
        {
            lock (locker)
            {
                // InsertOrReplace replaces a row with the same primary key, or inserts one when
                // none exists.
                return database.InsertOrReplace(newsSended);
            }
        }

        public int DeleteNewsSended(string usuario, string viaje, string dominio)
        {
            lock (locker)
            {
                // Removes the sent record for this user, trip and domain, and returns the number
                // of rows deleted.
                return database.Table<NewsSended>().Delete(n => n.Usuario.Equals(usuario) && n.Viaje.Equals(viaje) && n.Dominio.Equals(dominio));
            }
        }

       public NewsSended GetNewsSended(string usuario, string viaje, string dominio)
        {
            lock(locker)
            {
                // Returns the first record matching user, trip and domain, or null when there is
                // none.
                return database.Table<NewsSended>().FirstOrDefault(n => n.Usuario.Equals(usuario) && n.Viaje.Equals(viaje) && n.Dominio.Equals(dominio));
            }
        }
    }
}
