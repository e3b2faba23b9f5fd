/*
 * Binds one seat of a route sheet to the UI, with passenger, ticket, route, validation type and
 * luggage fields read from JSON. Each setter returns early on an equal value; otherwise it raises
 * change events for itself and for every computed property that reads it. Properties marked Ignore
 * are kept out of the SQLite table, and the computed ones derive display text, flags and an icon
 * name from the stored fields. SetLuggage builds InfoEquipaje from a luggage list, and that setter
 * then refreshes the luggage flags.
 */
using Newtonsoft.Json;
using SQLite;
using MimeRel.Localization;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// OnPropertyChanged comes from BaseViewModel. Public properties without Ignore become SQLite
    /// columns, and the Ignore ones stay out of the table.
    /// </summary>
    public class ItemHojaRuta : BaseViewModel
    {
        private string _IdButaca;

        [JsonProperty("idbutaca")]
        public string IdButaca
        {
            get
            {
                return this._IdButaca;
            }
            set
            {
                // The comparison is ordinal, so a change in letter case alone still counts as a
                // change. The early return keeps bindings from refreshing when the value is the
                // same.
                if (string.Equals(this._IdButaca, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._IdButaca = value;
                // IdButacaNum is parsed from this value, so it is notified along with it.
                this.OnPropertyChanged("IdButacaNum");
                this.OnPropertyChanged("IdButaca");
            }
        }

        private string _Estado;

        [JsonProperty("estado")]
        public string Estado
        {
            get
            {
                return this._Estado;
            }
            set
            {
                if (string.Equals(this._Estado, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Estado = value;
                this.OnPropertyChanged("Estado");
            }
        }

        private string _Serie;

        [JsonProperty("serie")]
        public string Serie
        {
            get
            {
                return this._Serie;
            }
            set
            {
                if (string.Equals(this._Serie, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Serie = value;
                // BoletoCompleto joins Serie and Boleto, so changing either one notifies it.
                this.OnPropertyChanged("BoletoCompleto");
                this.OnPropertyChanged("Serie");
            }
        }

        private string _Boleto;

        [JsonProperty("boleto")]
        public string Boleto
        {
            get
            {
                return this._Boleto;
            }
            set
            {
                if (string.Equals(this._Boleto, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Boleto = value;
                // HasPassenger and BoletoCompleto both read Boleto.
                this.OnPropertyChanged("HasPassenger");
                this.OnPropertyChanged("BoletoCompleto");
                this.OnPropertyChanged("Boleto");
            }
        }

        private string _Documento;

        [JsonProperty("documento")]
        public string Documento
        {
            get
            {
                return this._Documento;
            }
            set
            {
                if (string.Equals(this._Documento, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Documento = value;
                this.OnPropertyChanged("Documento");
            }
        }

        private string _Nombre;

        [JsonProperty("nombre")]
        public string Nombre
        {
            get
            {
                return this._Nombre;
            }
            set
            {
                if (string.Equals(this._Nombre, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Nombre = value;
                // NombreCompleto is built from Nombre and Apellido, so both setters raise it.
                this.OnPropertyChanged("NombreCompleto");
                this.OnPropertyChanged("Nombre");
            }
        }

        private string _Apellido;

        [JsonProperty("apellido")]
        public string Apellido
        {
            get
            {
                return this._Apellido;
            }
            set
            {
                if (string.Equals(this._Apellido, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Apellido = value;
                this.OnPropertyChanged("NombreCompleto");
                this.OnPropertyChanged("Apellido");
            }
        }

        private string _Telefono;

        [JsonProperty("telefono")]
        public string Telefono
        {
            get
            {
                return this._Telefono;
            }
            set
            {
                if (string.Equals(this._Telefono, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Telefono = value;
                this.OnPropertyChanged("Telefono");
            }
        }

        private string _Email;

        [JsonProperty("email")]
        public string Email
        {
            get
            {
                return this._Email;
            }
            set
            {
                if (string.Equals(this._Email, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Email = value;
                this.OnPropertyChanged("Email");
            }
        }

        private string _Origen;

        [JsonProperty("origen")]
        public string Origen
        {
            get
            {
                return this._Origen;
            }
            set
            {
                if (string.Equals(this._Origen, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Origen = value;
                this.OnPropertyChanged("Origen");
            }
        }

        private string _Destino;

        [JsonProperty("destino")]
        public string Destino
        {
            get
            {
                return this._Destino;
            }
            set
            {
                if (string.Equals(this._Destino, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Destino = value;
                this.OnPropertyChanged("Destino");
            }
        }

        private string _Hora;

        [JsonProperty("hora")]
        public string Hora
        {
            get
            {
                return this._Hora;
            }
            set
            {
                if (string.Equals(this._Hora, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Hora = value;
                this.OnPropertyChanged("Hora");
            }
        }

        private string _Catering;

        [JsonProperty("catering")]
        public string Catering
        {
            get
            {
                return this._Catering;
            }
            set
            {
                if (string.Equals(this._Catering, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Catering = value;
                this.OnPropertyChanged("Catering");
            }
        }

        private string _Observaciones;

        [JsonProperty("observaciones")]
        public string Observaciones
        {
            get
            {
                return this._Observaciones;
            }
            set
            {
                if (string.Equals(this._Observaciones, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._Observaciones = value;
                this.OnPropertyChanged("Observaciones");
            }
        }

        private int? _TipoValidacion;

        [JsonProperty("tipo_validacion")]
        public int? TipoValidacion
        {
            get
            {
                return this._TipoValidacion;
            }
            set
            {
                // The getter returns the same backing field. Nullable equality treats null and 0
                // as different, so going from null to 0 still raises the events, even though both
                // values hide the validation icon.
                if (this.TipoValidacion == value)
                {
                    return;
                }
                this._TipoValidacion = value;
                // The show and hide flags and the icon name all derive from this value.
                this.OnPropertyChanged("ShowTipoValidacion");
                this.OnPropertyChanged("HideTipoValidacion");
                this.OnPropertyChanged("TipoValidacionImage");
                this.OnPropertyChanged("TipoValidacion");
            }
        }

        private LuggageTicket[] _Tickets;

        /// <summary>
        /// Ignore keeps the array out of the SQLite row; it still arrives from JSON under
        /// "tickets".
        /// </summary>
        [JsonProperty("tickets")]
        [Ignore]
        public LuggageTicket[] Tickets
        {
            get
            {
                return this._Tickets;
            }
            set
            {
                // For arrays, object.Equals compares references. A new array with the same
                // contents still raises the event, while changing elements inside the same array
                // does not.
                if (object.Equals(this.Tickets, value))
                {
                    return;
                }
                this._Tickets = value;
                this.OnPropertyChanged("Tickets");
            }
        }

        private bool _ShowExtraInfo;

        /// <summary>
        /// This is view state with no JSON name, and toggling it also refreshes ShowViewMoreLbl.
        /// </summary>
        [Ignore]
        public bool ShowExtraInfo
        {
            get
            {
                return this._ShowExtraInfo;
            }
            set
            {
                if (this._ShowExtraInfo == value)
                {
                    return;
                }
                this._ShowExtraInfo = value;
                this.OnPropertyChanged("ShowViewMoreLbl");
                this.OnPropertyChanged("ShowExtraInfo");
            }
        }

        [Ignore]
        public bool ShowViewMoreLbl
        {
            get
            {
                // This is false only when ShowExtraInfo is true and InfoEquipaje is set. For
                // example, with ShowExtraInfo true and InfoEquipaje null it stays true, and with
                // ShowExtraInfo false it is true whatever the luggage text.
                return !this.ShowExtraInfo || !this.ShowInfoEquipaje;
            }
        }

        [Ignore]
        public bool HasPassenger
        {
            get
            {
                // Only the exact string "0" means no passenger, so a null Boleto and "00" both
                // count as having one.
                return this.Boleto != "0";
            }
        }

        [Ignore]
        public string BoletoCompleto
        {
            get
            {
                // For example, Serie "A" and Boleto "123" give "A-123". A null part becomes empty,
                // as in "-123".
                return $"{this.Serie}-{this.Boleto}";
            }
        }

        [Ignore]
        public int IdButacaNum
        {
            get
            {
                // int.Parse throws if IdButaca is null or not a plain integer such as "12A", so
                // every seat id that reaches this getter must be numeric.
                return int.Parse(this.IdButaca);
            }
        }

        [Ignore]
        public string NombreCompleto
        {
            get
            {
                // Null parts become empty in the concatenation, so Apellido "Pérez" with a null
                // Nombre gives "PÉREZ, ". ToUpper uses the current culture.
                return (this.Apellido + ", " + this.Nombre).ToUpper();
            }
        }

        [Ignore]
        public bool ShowTipoValidacion
        {
            get
            {
                // Null and 0 both mean there is nothing to show. Any other value makes this true,
                // including values that have no icon in TipoValidacionImage.
                var validationType = this.TipoValidacion;
                return validationType != null && validationType != 0;
            }
        }

        [Ignore]
        public bool HideTipoValidacion
        {
            get
            {
                var validationType = this.TipoValidacion;
                // This is always the negation of ShowTipoValidacion.
                return validationType == null || validationType == 0;
            }
        }

        [Ignore]
        public string TipoValidacionImage
        {
            get
            {
                var validationType = this.TipoValidacion;
                // 1 maps to the QR icon and 2 to the DNI icon. Null, 0 and any other value give no
                // image name.
                switch (validationType)
                {
                    case 1:
                        return "icon_circle_qr.png";
                    case 2:
                        return "icon_circle_dni.png";
                    default:
                        return null;
                }
            }
        }

        private bool _FetchingMoreData;

        /// <summary>
        /// Ignore keeps this flag out of the SQLite table, and its setter notifies only itself.
        /// </summary>
        [Ignore]
        public bool FetchingMoreData
        {
            get
            {
                return this._FetchingMoreData;
            }
            set
            {
                if (this._FetchingMoreData == value)
                {
                    return;
                }
                this._FetchingMoreData = value;
                this.OnPropertyChanged("FetchingMoreData");
            }
        }

        private string _InfoEquipaje;

        /// <summary>
        /// SetLuggage is the code here that fills this. Setting it also refreshes ShowInfoEquipaje
        /// and ShowViewMoreLbl.
        /// </summary>
        [Ignore]
        public string InfoEquipaje
        {
            get
            {
                return this._InfoEquipaje;
            }
            set
            {
                if (string.Equals(this._InfoEquipaje, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this._InfoEquipaje = value;
                this.OnPropertyChanged("ShowInfoEquipaje");
                this.OnPropertyChanged("ShowViewMoreLbl");
                this.OnPropertyChanged("InfoEquipaje");
            }
        }

        [Ignore]
        public bool ShowInfoEquipaje
        {
            get
            {
                // An empty string still counts as present and only null hides the luggage info,
                // while SetLuggage never produces null.
                return this.InfoEquipaje != null;
            }
        }

        public void SetLuggage(Luggage[] luggage)
        {
            // Items whose tipoEquipaje is exactly "1" go to the hand list, and every other value,
            // null included, goes to the hold list.
            var handLuggage = "";
            var holdLuggage = "";
            foreach (var item in luggage)
            {
                if (item.tipoEquipaje == "1")
                {
                    // The separator is added only after the first item, so names join as "a, b,
                    // c".
                    handLuggage += ((handLuggage.Length > 0 ? ", " : "") + item.equipaje);
                }
                else
                {
                    holdLuggage += ((holdLuggage.Length > 0 ? ", " : "") + item.equipaje);
                }
            }

            // An empty group shows "-". For example, hand items "bolso" and "mochila" with no hold
            // items give the DeMano label with ": bolso, mochila", then a newline, then the Bodega
            // label with ": -". An empty array still sets the text, so ShowInfoEquipaje turns
            // true, and a null array throws in the foreach.
            this.InfoEquipaje = AppResources.DeMano + ": " + (handLuggage.Length > 0 ? handLuggage : "-") + "\n" + AppResources.Bodega + ": " + (holdLuggage.Length > 0 ? holdLuggage : "-");
        }
    }
}
