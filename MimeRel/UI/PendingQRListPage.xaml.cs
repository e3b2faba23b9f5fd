/*
 * Keeps a page listing stored QR and DNI codes that still await server validation, and lets the
 * user validate or view them. Activating the page reloads the list from the local database and
 * subscribes to "QrCodeValidated" messages, which update matching rows; deactivating drops that
 * subscription. A tapped row is either validated alone or, once processed, opened in a modal
 * validator page and then removed. Pull-to-refresh validates the unprocessed rows one after
 * another, each request starting only after the previous one has answered.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MimeRel.Data;
using MimeRel.Data.Api;
using MimeRel.Data.Model;
using MimeRel.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MimeRel.UI
{
    public partial class PendingQRListPage : ContentPage, IActivatePage
    {
        /// <summary>
        /// Both helpers are read once, when the page is constructed, and used by every request and
        /// save below.
        /// </summary>
        private readonly ApiHelper apiHelper = ApiHelper.Instance;
        private readonly DatabaseHelper database = App.Database;
        private ObservableCollection<QrCode> _codes;
        public ObservableCollection<QrCode> codes {
            get => _codes;
            set
            {
                // Assigning the same collection again, or null over null, raises no change
                // notification.
                if (Equals(codes, value))
                    return;

                _codes = value;
                OnPropertyChanged(nameof(codes));
        }
        }
        public PendingQRListPage()
        {
            InitializeComponent();
            // Stamps the shared database object with the time this page was built.
            App.Database.LastUse = System.DateTime.Now;
        }

        /// <summary>
        /// Rebuilds the collection from the database on every activation and shows the empty label
        /// instead of the list when nothing is stored.
        /// </summary>
        private void LoadList() {
            codes = new ObservableCollection<QrCode>(database.GetQrCodes());
            ListViewQR.ItemsSource = codes;
            if (codes.Count == 0) {
                LblEmpty.IsVisible = true;
                ListViewQR.IsVisible = false;
            } else {
                LblEmpty.IsVisible = false;
                ListViewQR.IsVisible = true;
            }
        }

        /// <summary>
        /// Loading comes before subscribing, so incoming messages always index into the freshly
        /// loaded collection.
        /// </summary>
        public void Active(bool active)
        {
            if (active)
            {
                LoadList();
                ListenForSync();
            }
            else
            {
                MessagingCenter.Unsubscribe<QrCode>(this, "QrCodeValidated");
            }
        }

        private void ListenForSync() {
            // The bound rows are changed inside BeginInvokeOnMainThread, so a message sent from a
            // background thread still updates them on the UI thread.
            MessagingCenter.Subscribe<QrCode>(this, "QrCodeValidated", (qrCode) => {
                Device.BeginInvokeOnMainThread( () => {
                    // IndexOf relies on QrCode equality: QrCode compares stored codes by ID, so the
                    // row is found and updated even when the sender's instance is another copy.
                    int index = codes.IndexOf(qrCode);
                    // IndexOf gives -1 for a code that is not in the list, and then the message is
                    // ignored.
                    if (index >= 0 && index < codes.Count) {
                        var item = codes[index];
                        item.IsValid = qrCode.IsValid;
                        item.IsValidating = false;
                        item.WasProcessed = true;
                    }
                });
            });
        }

        private async void OnItemSelectedAsync(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection at the end raises this event again with no selection, and
            // this check ends that second call.
            if(ListViewQR.SelectedItem == null) {
                return;
            }
            var item = (QrCode) ListViewQR.SelectedItem;
            if (!item.WasProcessed)
            {
                // Starts the request without waiting; the row shows its validating state until the
                // reply comes.
                ValidateItem(item);
            }
            else
            {
                await ShowItemDetailAsync(item);
            }
            ListViewQR.SelectedItem = null;
        }

        private void OnRefresh(object sender, System.EventArgs e)
        {
            // The chain starts at the first row; IsRefreshing is cleared when the chain reaches
            // the end or stops.
            ValidateItemAtPos(0);
        }

        /// <summary>
        /// True means the item got an answer or was dropped; false means the request failed or
        /// returned no result.
        /// </summary>
        private delegate void ValidationHandler(bool processed);

        /// <summary>
        /// With rows [A processed, B, C], position 0 skips to 1 and validates B; on success
        /// IndexOf(B)+1 gives 2, C is validated, then 3 is past Count and refreshing ends.
        /// </summary>
        private void ValidateItemAtPos(int pos) {
            if(pos < codes.Count) {
                var item = codes[pos];
                if (!item.WasProcessed) {
                    ValidateItem(item, processed => {
                        if (processed) {
                            // A dropped item is no longer in the list: the chain goes on from the
                            // start, where every item before it is already processed.
                            ValidateItemAtPos(codes.IndexOf(item) + 1);
                        }
                        else {
                            // A failure stops the chain, so later rows wait for the next refresh.
                            ListViewQR.IsRefreshing = false;
                        }
                    });
                } else {
                    ValidateItemAtPos(pos + 1);
                }
            } else {
                ListViewQR.IsRefreshing = false;
            }
        }

        /// <summary>
        /// The handler defaults to a no-op, so a single tap needs no follow-up.
        /// </summary>
        private void ValidateItem(QrCode item, ValidationHandler handler = null)
        {
            if (handler == null) {
                handler = (processed) => { };
            }
            item.IsValidating = true;
            // Rows with a boleto number are sent as QR codes; the rest are looked up by DNI.
            if (item.HasNroBoleto)
            {
                apiHelper.ValidateQR(item,
                    new TelrevioApi.ApiResultListener<QrCodeValidationTO>(delegate (QrCodeValidationTO result)
                    {
                        item.IsValidating = false;
                        // A reply without a result is no answer: the code stays queued.
                        if (result == null)
                        {
                            handler(false);
                            return;
                        }
                        // Marking the row processed and saving it means a reload keeps the answer,
                        // and a later tap opens the detail page instead of validating again.
                        item.WasProcessed = true;
                        item.IsValid = result.status;
                        item.InvalidReason = result.message;
                        item.ValidadoPreviamente = result.validadoPreviamente;
                        database.SaveItem(item);
                        handler(true);
                    }),
                    new ApiHelper.ErrorListener(delegate ()
                    {
                        // WasProcessed stays false, so the row can be retried by a tap or a
                        // refresh.
                        item.IsValidating = false;
                        handler(false);
                    })
                );
            }
            else
            {
                // Same result handling as the QR branch, applied to the stored DNI record.
                DNICode dni = App.Database.GetDNICode(item.DNI);
                if (dni != null)
                {
                    ApiHelper.Instance.ValidateDNI(dni,
                        new TelrevioApi.ApiResultListener<QrCodeValidationTO>(delegate (QrCodeValidationTO result)
                        {
                            item.IsValidating = false;
                            if (result == null)
                            {
                                handler(false);
                                return;
                            }
                            item.WasProcessed = true;
                            item.IsValid = result.status;
                            item.InvalidReason = result.message;
                            item.ValidadoPreviamente = result.validadoPreviamente;
                            database.SaveItem(item);
                            handler(true);
                        }),
                        new ApiHelper.ErrorListener(delegate ()
                        {
                            item.IsValidating = false;
                            handler(false);
                        })
                    );
                }
                else
                {
                    // A DNI entry whose DNICode record is gone cannot be sent, so it is dropped
                    // from storage and the list instead of being validated, and the chain goes on.
                    database.DeleteQrCode(item.ID);
                    codes.Remove(item);
                    handler(true);
                }
            }
        }

        /// <summary>
        /// Opens the validator page modally for the row, then deletes the row, and for DNI rows
        /// also its DNI record, once the push has completed.
        /// </summary>
        private async Task ShowItemDetailAsync(QrCode item)
        {
            if (item.HasNroBoleto)
            {
                NavigationPage navigationPage = ((App)Application.Current).GetNavigationPage(new QrCodeValidatorPage(item));
                await base.Navigation.PushModalAsync(navigationPage);
            }
            else
            {
                DNICode dni = App.Database.GetDNICode(item.DNI);
                if (dni != null)
                {
                    NavigationPage navigationPage = ((App)Application.Current).GetNavigationPage(new QrCodeValidatorPage(dni, item));
                    await base.Navigation.PushModalAsync(navigationPage);
                    database.DeleteDNICode(dni.ID);
                }
            }
            // Runs on every branch, so a processed row is removed after viewing even when its DNI
            // record was missing and no page opened.
            database.DeleteQrCode(item.ID);
            codes.Remove(item);
        }
    }
}
