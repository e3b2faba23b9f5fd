using System;

namespace MimeRel.Data.Model
{
    /// <summary>
    /// A passenger who boards or gets off at a stop. SubeBaja is "S" when the passenger boards
    /// there, anything else when they get off.
    /// </summary>
    public class PassengerInfo
    {
        public string NroSerie { get; set; }

        public string IdBoleto { get; set; }

        public string Butaca { get; set; }

        public string Boleto { get; set; }

        public string Observaciones { get; set; }

        public bool Embarcado { get; set; }

        public string SubeBaja { get; set; }

        public bool ShowComments => !String.IsNullOrEmpty(Observaciones);

        public string SubeBajaImage => SubeBaja == "S" ? "icon_bus_in.png" : "icon_bus_out.png";

        public string StatusImage => Embarcado ? "icon_sucess.png" : "icon_warning.png";
    }
}
