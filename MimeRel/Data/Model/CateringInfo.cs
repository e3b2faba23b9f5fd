using System;
using SQLite;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// One catering service of the trip. ShowExtraInfo is display state toggled while shown, so it
    /// notifies and is not stored.
    /// </summary>
    public class CateringInfo : BaseViewModel
    {
        public string TipoServicio { get; set; }

        public string Categoria { get; set; }

        public string Servicio { get; set; }

        public string Cantidad { get; set; }

        public string FechaHora { get; set; }

        public string LocalidadSirve { get; set; }

        public string LocalidadSuministro { get; set; }

        /// <summary>
        /// Orders the services in the list.
        /// </summary>
        public DateTime Timestamp { get; set; }

        bool showExtraInfo;
        [Ignore]
        public bool ShowExtraInfo
        {
            get { return showExtraInfo; }
            set
            {
                if (showExtraInfo == value)
                    return;
                showExtraInfo = value;
                OnPropertyChanged("ShowExtraInfo");
            }
        }
    }
}
