using System;
using SQLite;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// A scanned ticket, or a DNI check queued as one (then only DNI, Nombre and Apellido are set).
    /// Read from the ticket QR's JSON and stored in SQLite; the validation state notifies because
    /// the pending list changes it while shown.
    /// </summary>
    public class QrCode : BaseViewModel
    {
        [PrimaryKey, AutoIncrement]
        public int ID { get; set; }

        /// <summary>
        /// "SERIE-BOLETO", e.g. "A12-3456".
        /// </summary>
        public string NroBoleto { get; set; } = string.Empty;

        public string DNI { get; set; }

        public string Nombre { get; set; }

        public string Apellido { get; set; }

        public string Butaca { get; set; }

        public string Viaje { get; set; }

        public string Origen { get; set; }

        public string Destino { get; set; }

        public string Empresa { get; set; }

        public string FechaHora { get; set; }

        public string Serie { get; set; }

        public string IdBoleto { get; set; }

        public DateTime FechaHoraEscaneo { get; set; }

        bool wasProcessed;
        /// <summary>
        /// True once the server has answered for this code.
        /// </summary>
        public bool WasProcessed
        {
            get { return wasProcessed; }
            set
            {
                if (wasProcessed == value)
                    return;
                wasProcessed = value;
                OnPropertyChanged("StatusImage");
                OnPropertyChanged("ActionImage");
                OnPropertyChanged("WasProcessed");
            }
        }

        bool isValid;
        public bool IsValid
        {
            get { return isValid; }
            set
            {
                if (isValid == value)
                    return;
                isValid = value;
                OnPropertyChanged("StatusImage");
                OnPropertyChanged("IsValid");
            }
        }

        bool isValidating;
        /// <summary>
        /// Set only while a request for this code is running; not stored.
        /// </summary>
        [Ignore]
        public bool IsValidating
        {
            get { return isValidating; }
            set
            {
                if (isValidating == value)
                    return;
                isValidating = value;
                OnPropertyChanged("IsValidating");
            }
        }

        string invalidReason;
        public string InvalidReason
        {
            get { return invalidReason; }
            set
            {
                if (String.Equals(invalidReason, value, StringComparison.Ordinal))
                    return;
                invalidReason = value;
                OnPropertyChanged("InvalidReason");
            }
        }

        bool? validadoPreviamente;
        public bool? ValidadoPreviamente
        {
            get { return validadoPreviamente; }
            set
            {
                if (validadoPreviamente == value)
                    return;
                validadoPreviamente = value;
                OnPropertyChanged("ValidadoPreviamente");
            }
        }

        /// <summary>
        /// DNI entries carry no ticket number.
        /// </summary>
        [Ignore]
        public bool HasNroBoleto => !String.IsNullOrEmpty(NroBoleto);

        /// <summary>
        /// For example Nombre "Juan" and Apellido "Perez" give "Juan Perez"; a missing part is left
        /// out.
        /// </summary>
        [Ignore]
        public string NombreApellido => ((Nombre ?? "") + " " + (Apellido ?? "")).Trim();

        /// <summary>
        /// Warning while waiting for the server, then success or error by IsValid.
        /// </summary>
        [Ignore]
        public string StatusImage
        {
            get
            {
                if (!WasProcessed)
                    return "icon_warning.png";
                return IsValid ? "icon_sucess.png" : "icon_error.png";
            }
        }

        /// <summary>
        /// What a tap does: validate a pending code, or show a processed one.
        /// </summary>
        [Ignore]
        public string ActionImage => WasProcessed ? "icon_show.png" : "icon_refresh.png";

        /// <summary>
        /// Stored codes are the same code when their IDs match, so a copy read again from the
        /// database finds its row in a shown list. Unsaved codes (ID 0) equal only themselves.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as QrCode;
            if (other == null)
                return false;
            if (ID == 0 || other.ID == 0)
                return ReferenceEquals(this, other);
            return ID == other.ID;
        }

        public override int GetHashCode()
        {
            return ID == 0 ? base.GetHashCode() : ID.GetHashCode();
        }
    }
}
