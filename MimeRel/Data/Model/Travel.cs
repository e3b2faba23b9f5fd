using System;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// A trip assigned to the crew member. Viaje is the travel number; Notificado null or "0"
    /// means the assignment is not confirmed yet.
    /// </summary>
    public class Travel
    {
        public string IdViaje { get; set; }

        public string Viaje { get; set; }

        public string Notificado { get; set; }

        public DateTime FechaSale { get; set; }

        public DateTime FechaLlega { get; set; }

        public string DescripcionLocalidadOrigen { get; set; }

        public string DescripcionLocalidadDestino { get; set; }

        /// <summary>
        /// For example "1234 - 05/03/2024 07:30".
        /// </summary>
        public string ViajeFechaSalida => Viaje + " - " + FechaSale.ToString("dd/MM/yyyy HH:mm");
    }
}
