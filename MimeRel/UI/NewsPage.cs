/*
 * Shows the reports ("news" rows) for one trip and the bus chosen in a picker, and lets the user
 * add, delete and send them. Choosing a bus calls SetPage, which runs ReadNews. ReadNews first
 * looks for a local record that the reports were already sent, and otherwise loads the rows stored
 * in the local database into newsList. New rows are saved locally, and the two send buttons post a
 * News object through ApiHelper with a result listener and an error listener. SetState, SetNoNews
 * and SetNewsSended show and hide controls and turn them on or off, and operators are always left
 * read-only.
 */
namespace MimeRel.UI {
    
    public partial class NewsPage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// Taken from Application.Current and used here only to record the time of last use.
        /// </summary>
        private global::MimeRel.App app;
        
        /// <summary>
        /// The trip whose reports are shown; it may be null, and most handlers check it before
        /// building keys from it.
        /// </summary>
        private global::MimeRel.Data.Model.Travel viaje;
        
        /// <summary>
        /// Buses that back pickCoches; each send and lookup uses the selected one's Dominio.
        /// </summary>
        private global::System.Collections.Generic.List<global::MimeRel.Data.Model.BusTravel> coches;
        
        public NewsPage(global::MimeRel.Data.Model.Travel viaje, global::System.Collections.Generic.List<global::MimeRel.Data.Model.BusTravel> coches) {
            this.Title = MimeRel.Localization.AppResources.LblNews;
            this.InitializeComponent();
            this.app = ((global::MimeRel.App)(global::Xamarin.Forms.Application.Current));
            this.app.SetLastUse(System.DateTime.Now);
            // The add-row panel starts hidden and is only shown by btnOpenAdd_Clicked.
            this.AddNew.IsVisible = false;
            this.viaje = viaje;
            this.coches = coches;
            if ((this.viaje != null)) {
                this.lblTravel.Text = this.viaje.Viaje;
            }
            if (((this.coches != null) 
                        && (this.coches.Count > 0))) {
                this.pickCoches.ItemsSource = this.coches;
                // The handler is attached before the first item is selected on the next line, so
                // that selection fires it and loads the first bus's reports without a separate
                // call.
                this.pickCoches.SelectedIndexChanged += async (s, e) => {
                    await this.SetPage();
                };
                this.pickCoches.SelectedItem = this.coches[0];
                // With exactly one bus there is nothing to choose, so the picker is locked and the
                // "more buses" image is hidden.
                if (this.coches.Count.Equals(1)) {
                    this.pickCoches.IsEnabled = false;
                    this.imgMasCoches.IsVisible = false;
                }
                else {
                    this.pickCoches.IsEnabled = true;
                    this.imgMasCoches.IsVisible = true;
                }
            }
            // The "SINN" sector is left out of the list; it is only used by btnSendNoNews_Clicked
            // for the automatic no-news row.
            this.pickSectores.ItemsSource = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(System.Linq.Enumerable.ToList(global::MimeRel.Data.Model.NewSector.Sectores.Values), (n => (n.Sector.Equals("SINN") == false))));
            // No sector is selected at first; btnSaveNewClose_Clicked rejects a save while the
            // index is still -1.
            this.pickSectores.SelectedIndex = -1;
            this.pickSectores.SelectedIndexChanged += async (s, e) => {
                if ((this.pickSectores.SelectedItem != null)) {
                    global::MimeRel.Data.Model.NewSector newSector = (this.pickSectores.SelectedItem as global::MimeRel.Data.Model.NewSector);
                    if ((newSector != null)) {
                        if (newSector.Sector.Equals("SINN")) {
                            this.edtText.Text = newSector.Descripcion;
                            this.edtText.IsEnabled = false;
                        }
                        else {
                            // Picking any ordinary sector clears the editor and makes it editable
                            // for new text.
                            this.edtText.IsEnabled = true;
                            this.edtText.Text = string.Empty;
                        }
                    }
                }
            };
            // Called by newsList to delete a row. It returns true only when the row is non-null
            // and the database reports at least one deleted row, and in that case it reloads the
            // list first.
            this.newsList.FuncRemove = async (n) => {
                this.SetState(false);
                await System.Threading.Tasks.Task.Delay(500);
                bool result = false;
                if (((n != null) 
                            && (global::MimeRel.App.Database.DeleteNewRow(n.Id) > 0))) {
                    this.ReadNews();
                    result = true;
                }
                await System.Threading.Tasks.Task.Delay(500);
                this.SetState(true);
                return result;
            };
            // With no argument, SetNoNews hides the list, the no-news label and both send buttons
            // until ReadNews decides which state applies.
            this.SetNoNews();
        }
        
        /// <summary>
        /// Shows the busy overlay, pauses 500 ms, reloads, pauses another 500 ms and returns to
        /// idle, so the overlay stays up for about a second. NewsOldPage pages are also driven
        /// through a call to their own SetPage after they are pushed.
        /// </summary>
        public async System.Threading.Tasks.Task SetPage() {
            this.SetState(false);
            await System.Threading.Tasks.Task.Delay(500);
            this.ReadNews();
            await System.Threading.Tasks.Task.Delay(500);
            this.SetState(true);
        }
        
        /// <summary>
        /// True once the arrival time is at or before now; an arrival of 10:00 counts as finished
        /// from 10:00 itself.
        /// </summary>
        private bool FinishedTravel() {
            return (this.viaje.FechaLlega <= System.DateTime.Now);
        }
        
        /// <summary>
        /// Does nothing unless a bus, and the trip, are selected.
        /// </summary>
        private void ReadNews() {
            if ((this.pickCoches.SelectedItem != null)) {
                global::MimeRel.Data.Model.BusTravel coche = (this.pickCoches.SelectedItem as global::MimeRel.Data.Model.BusTravel);
                if (((coche != null) 
                            && (this.viaje != null))) {
                    // Lookups use the logged user's Legajo, the trip id and the bus Dominio with
                    // hyphens removed, so "AB-123" and "AB123" map to the same key.
                    global::MimeRel.Data.Model.NewsSended newsSended = global::MimeRel.App.Database.GetNewsSended(global::MimeRel.App.TimeUserLogged.Item.Legajo, this.viaje.IdViaje, coche.Dominio.Replace("-", string.Empty));
                    // A sent record counts only when user, bus and trip are all non-empty;
                    // otherwise the page falls back to showing stored rows.
                    if (((newsSended != null) 
                                && ((string.IsNullOrEmpty(newsSended.Usuario) == false) 
                                && ((string.IsNullOrEmpty(newsSended.Dominio) == false) 
                                && (string.IsNullOrEmpty(newsSended.Viaje) == false))))) {
                        this.SetNewsSended();
                    }
                    else {
                        System.Collections.Generic.List<global::MimeRel.Data.Model.NewRow> newRows = global::MimeRel.App.Database.GetNewRows(global::MimeRel.App.TimeUserLogged.Item.Legajo, this.viaje.IdViaje, coche.Dominio.Replace("-", string.Empty));
                        if (((newRows != null) 
                                    && (newRows.Count > 0))) {
                            this.SetNoNews(false);
                            this.newsList.SetNews(newRows);
                        }
                        else {
                            this.SetNoNews(true);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// idle=false shows the overlay and spinner and disables the history and add buttons.
        /// </summary>
        private void SetState(bool idle) {
            this.progressMask.IsVisible = (idle == false);
            this.progress.IsVisible = (idle == false);
            // The send buttons do not depend on idle: they are enabled only when the trip has
            // finished, even while the page is busy.
            this.btnSend.IsEnabled = this.FinishedTravel();
            this.btnSendNoNews.IsEnabled = this.FinishedTravel();
            this.btnOpenOld.IsEnabled = idle;
            this.btnOpenAdd.IsEnabled = idle;
            // Operators are always read-only, whatever idle and the trip's state are; the history
            // button stays as set above.
            if (MimeRel.App.IsOperator()) {
                this.newsList.IsReadOnly = true;
                this.btnSend.IsEnabled = false;
                this.btnSendNoNews.IsEnabled = false;
                this.btnOpenAdd.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Clears the previous sector and text before opening the panel, so each new row starts
        /// empty.
        /// </summary>
        private async void btnOpenAdd_Clicked(object sender, global::System.EventArgs e) {
            this.pickSectores.SelectedIndex = -1;
            this.edtText.Text = string.Empty;
            this.ShowAddNewRow(true);
        }
        
        /// <summary>
        /// Sends a single no-news row for the selected bus and trip.
        /// </summary>
        private async void btnSendNoNews_Clicked(object sender, global::System.EventArgs e) {
            this.SetState(false);
            if ((this.pickCoches.SelectedItem != null)) {
                global::MimeRel.Data.Model.BusTravel coche = (this.pickCoches.SelectedItem as global::MimeRel.Data.Model.BusTravel);
                if (((coche != null) 
                            && (this.viaje != null))) {
                    // The row's sector and text both come from the "SINN" entry, not from user
                    // input.
                    global::MimeRel.Data.Model.NewSector newSector = global::MimeRel.Data.Model.NewSector.Sectores["SINN"];
                    global::MimeRel.Data.Model.News news = new global::MimeRel.Data.Model.News {
                        // The date is sent as day/month/year, e.g. "05/03/2024". The time is
                        // TimeOfDay's default text, e.g. "14:05:09.1234567".
                        Fecha = System.DateTime.Now.Date.ToString("dd/MM/yyyy"),
                        Hora = System.DateTime.Now.TimeOfDay.ToString(),
                        Usuario = global::MimeRel.App.TimeUserLogged.Item.Legajo,
                        Viaje = this.viaje.IdViaje,
                        Dominio = coche.Dominio.Replace("-", string.Empty),
                        Row = new System.Collections.Generic.List<global::MimeRel.Data.Model.NewRow> {
                            new global::MimeRel.Data.Model.NewRow {
                                Sector = newSector.Sector,
                                Texto = newSector.Descripcion}}};
                    await MimeRel.Data.Api.ApiHelper.Instance.SendNews(news, new global::MimeRel.Data.Api.TelrevioApi.ApiResultListener<global::MimeRel.Data.Model.StatusSaveNews>(async (r) => {
                        if ((r != null)) {
                            if ((string.IsNullOrWhiteSpace(r.Status) == false)) {
                                // Only a status of "0" stores the sent record. Any other status
                                // still shows the server's description, but leaves the page open
                                // to further sends.
                                if (r.Status.Equals("0")) {
                                    global::MimeRel.App.Database.SaveNewsSended(new global::MimeRel.Data.Model.NewsSended {
                                        Usuario = global::MimeRel.App.TimeUserLogged.Item.Legajo,
                                        Viaje = this.viaje.IdViaje,
                                        Dominio = coche.Dominio.Replace("-", string.Empty)});
                                }
                            }
                            await this.DisplayAlert(MimeRel.Localization.AppResources.AppName, r.Descripcion, MimeRel.Localization.AppResources.Accept);
                        }
                        else {
                            await this.DisplayAlert(MimeRel.Localization.AppResources.AppName, MimeRel.Localization.AppResources.NewsSendFail, MimeRel.Localization.AppResources.Accept);
                        }
                        // Reloading after any result moves the page into the sent state when the
                        // record was just saved.
                        this.ReadNews();
                        this.SetState(true);
                        return;
                    }), new global::MimeRel.Data.Api.ApiHelper.ErrorListener(async () => {
                            // The error listener shows the generic failure message and returns the
                            // page to idle without reloading.
                            await this.DisplayAlert(MimeRel.Localization.AppResources.AppName, MimeRel.Localization.AppResources.NewsSendFail, MimeRel.Localization.AppResources.Accept);
                            this.SetState(true);
                            return;
                        }));
                }
            }
            // Also reached when no bus or trip is selected, so the page does not stay in the busy
            // state in that case.
            this.SetState(true);
        }
        
        private async void btnSaveNewClose_Clicked(object sender, global::System.EventArgs e) {
            if (((this.pickSectores.SelectedItem == null) 
                        || (this.pickSectores.SelectedIndex == -1))) {
                await this.DisplayAlert(MimeRel.Localization.AppResources.AppName, MimeRel.Localization.AppResources.NoSelectSector, MimeRel.Localization.AppResources.Accept);
                return;
            }
            // The text must have at least 10 characters. The length is checked before trimming, so
            // "   abc     " (11 characters) passes and is stored as "ABC".
            if ((string.IsNullOrEmpty(this.edtText.Text) 
                        || (this.edtText.Text.Length < 10))) {
                await this.DisplayAlert(MimeRel.Localization.AppResources.AppName, MimeRel.Localization.AppResources.TextNewsShort, MimeRel.Localization.AppResources.Accept);
                return;
            }
            // Hiding the panel also hides the shared mask, which SetState then shows again as the
            // busy overlay.
            this.ShowAddNewRow(false);
            this.SetState(false);
            await System.Threading.Tasks.Task.Delay(500);
            if ((this.pickSectores.SelectedItem != null)) {
                global::MimeRel.Data.Model.NewSector newSector = (this.pickSectores.SelectedItem as global::MimeRel.Data.Model.NewSector);
                if (((newSector != null) 
                            && (this.pickCoches.SelectedItem != null))) {
                    global::MimeRel.Data.Model.BusTravel coche = (this.pickCoches.SelectedItem as global::MimeRel.Data.Model.BusTravel);
                    if (((coche != null) 
                                && (this.viaje != null))) {
                        global::MimeRel.Data.Model.NewRow newRow = new global::MimeRel.Data.Model.NewRow {
                            // Unlike the News header, this date uses the culture's default
                            // DateTime text, which includes a midnight time.
                            Fecha = System.DateTime.Now.Date.ToString(),
                            Hora = System.DateTime.Now.TimeOfDay.ToString(),
                            Dominio = coche.Dominio.Replace("-", string.Empty),
                            Viaje = this.viaje.IdViaje,
                            Sector = newSector.Sector,
                            Usuario = global::MimeRel.App.TimeUserLogged.Item.Legajo,
                            Texto = this.edtText.Text.Trim().ToUpper()};
                        // The list is reloaded only when the database reports at least one saved
                        // row; a failed save leaves the list as it was.
                        if ((global::MimeRel.App.Database.SaveNewRow(newRow) > 0)) {
                            this.ReadNews();
                        }
                    }
                }
            }
            await System.Threading.Tasks.Task.Delay(500);
            this.SetState(true);
        }
        
        /// <summary>
        /// Closes the panel without saving; whatever was entered stays until the panel is opened
        /// again.
        /// </summary>
        private async void btnAddNewClose_Clicked(object sender, global::System.EventArgs e) {
            this.ShowAddNewRow(false);
        }
        
        /// <summary>
        /// The mask is shared with SetState's busy overlay, so it is shown and hidden together with
        /// the panel here.
        /// </summary>
        private void ShowAddNewRow(bool show) {
            this.progressMask.IsVisible = show;
            this.AddNew.IsVisible = show;
        }
        
        /// <summary>
        /// Sends the rows currently held by newsList; nothing is posted if that list is empty or no
        /// bus is selected.
        /// </summary>
        private async void btnSend_Clicked(object sender, global::System.EventArgs e) {
            this.SetState(false);
            System.Collections.Generic.List<global::MimeRel.Data.Model.NewRow> rows = this.newsList.GetNewRows();
            if ((((rows != null) 
                        && (rows.Count > 0)) 
                        && (this.pickCoches.SelectedItem != null))) {
                global::MimeRel.Data.Model.BusTravel coche = (this.pickCoches.SelectedItem as global::MimeRel.Data.Model.BusTravel);
                if (((coche != null) 
                            && (this.viaje != null))) {
                    global::MimeRel.Data.Model.News news = new global::MimeRel.Data.Model.News {
                        Fecha = System.DateTime.Now.Date.ToString("dd/MM/yyyy"),
                        Hora = System.DateTime.Now.TimeOfDay.ToString(),
                        Dominio = coche.Dominio.Replace("-", string.Empty),
                        Usuario = global::MimeRel.App.TimeUserLogged.Item.Legajo,
                        Viaje = this.viaje.IdViaje,
                        Row = rows};
                    await MimeRel.Data.Api.ApiHelper.Instance.SendNews(news, new global::MimeRel.Data.Api.TelrevioApi.ApiResultListener<global::MimeRel.Data.Model.StatusSaveNews>(async (r) => {
                        if ((r != null)) {
                            if ((string.IsNullOrWhiteSpace(r.Status) == false)) {
                                // On status "0" the local rows for this user, trip and bus are
                                // deleted before the sent record is saved, so the next ReadNews
                                // shows the sent state and not stale rows.
                                if (r.Status.Equals("0")) {
                                    global::MimeRel.App.Database.DeleteNews(global::MimeRel.App.TimeUserLogged.Item.Legajo, this.viaje.IdViaje, coche.Dominio.Replace("-", string.Empty));
                                    global::MimeRel.App.Database.SaveNewsSended(new global::MimeRel.Data.Model.NewsSended() {
                                        Usuario = global::MimeRel.App.TimeUserLogged.Item.Legajo,
                                        Viaje = this.viaje.IdViaje,
                                        Dominio = coche.Dominio.Replace("-", string.Empty)});
                                }
                            }
                            // The server's description is shown with an empty title, unlike the
                            // no-news send.
                            await this.DisplayAlert(string.Empty, r.Descripcion, MimeRel.Localization.AppResources.Accept);
                        }
                        else {
                            await this.DisplayAlert(MimeRel.Localization.AppResources.AppName, MimeRel.Localization.AppResources.NewsSendFail, MimeRel.Localization.AppResources.Accept);
                        }
                        this.ReadNews();
                        this.SetState(true);
                        return;
                    }), new global::MimeRel.Data.Api.ApiHelper.ErrorListener(async () => {
                            await this.DisplayAlert(MimeRel.Localization.AppResources.AppName, MimeRel.Localization.AppResources.NewsSendFail, MimeRel.Localization.AppResources.Accept);
                            this.SetState(true);
                        }));
                }
            }
            // Also covers the case where nothing was sent, so the page always returns to idle.
            this.SetState(true);
        }
        
        /// <summary>
        /// Opens the report history for the selected bus and loads it once navigation has
        /// completed.
        /// </summary>
        private async void btnOpenOld_Clicked(object sender, global::System.EventArgs e) {
            if ((this.pickCoches.SelectedItem != null)) {
                global::MimeRel.Data.Model.BusTravel coche = (this.pickCoches.SelectedItem as global::MimeRel.Data.Model.BusTravel);
                if ((coche != null)) {
                    global::MimeRel.UI.NewsOldPage newsOldPage = new global::MimeRel.UI.NewsOldPage(coche);
                    await this.Navigation.PushAsync(newsOldPage);
                    newsOldPage.SetPage();
                }
            }
        }
        
        /// <summary>
        /// null gives a neutral layout with everything hidden. true shows the no-news label and its
        /// send button. false shows the list and the normal send button. In both non-null cases the
        /// add button is visible.
        /// </summary>
        private void SetNoNews(bool? noNews = null) {
            if (noNews.HasValue) {
                this.lblNoNews.IsVisible = noNews.Value;
                this.btnSendNoNews.IsVisible = noNews.Value;
                this.newsList.IsVisible = (noNews.Value == false);
                this.btnSend.IsVisible = (noNews.Value == false);
                this.btnOpenAdd.IsVisible = true;
            }
            else {
                this.lblNoNews.IsVisible = false;
                this.btnSendNoNews.IsVisible = false;
                this.newsList.IsVisible = false;
                this.btnSend.IsVisible = false;
            }
            // The sent label is always hidden here; only SetNewsSended turns it back on.
            this.lblNewsSended.IsVisible = false;
            if (MimeRel.App.IsOperator()) {
                this.newsList.IsReadOnly = true;
                this.btnSend.IsEnabled = false;
                this.btnSendNoNews.IsEnabled = false;
                this.btnOpenAdd.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Starts from the neutral layout, then hides the add button and shows the sent label, so
        /// no new rows can be added for that bus.
        /// </summary>
        private void SetNewsSended() {
            this.SetNoNews();
            this.btnOpenAdd.IsVisible = false;
            this.lblNewsSended.IsVisible = true;
            if (MimeRel.App.IsOperator()) {
                this.btnSend.IsEnabled = false;
                this.btnSendNoNews.IsEnabled = false;
                this.btnOpenAdd.IsEnabled = false;
            }
        }
        
        /// <summary>
        /// Focusing the bus picker opens its selection list.
        /// </summary>
        private void OpenPickerCoches(object sender, global::System.EventArgs e) {
            this.pickCoches.Focus();
        }
    }
}
