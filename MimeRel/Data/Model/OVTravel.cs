/*
 * Models a travel order read from JSON: client, service, vehicle and crew fields, an outbound Ida
 * leg, an optional Vuelta leg, and stop and driver lists that arrive wrapped in objects holding an
 * ITEM array. Private wrapper members take that JSON shape, and public list properties unwrap
 * them, returning an empty list when nothing is there. ConductoresJson turns the drivers into a
 * string for the stored row. The computed time properties parse the legs' date and time strings as
 * "dd-MM-yyyy HH:mm", and the return-leg properties treat IdaVuelta "S" as the only value with a
 * return leg.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace MimeRel.Data.Model
{
    public class OVTravel
    {
        [JsonProperty("Accion")]
        public string Accion { get; set; }

        [JsonProperty("OrdenDeViaje")]
        public long OrdenDeViaje { get; set; }

        [JsonProperty("EstadoAprobacion")]
        public string EstadoAprobacion { get; set; }

        [JsonProperty("IdCliente")]
        public string IdCliente { get; set; }

        [JsonProperty("Cliente")]
        public string Cliente { get; set; }

        [JsonProperty("TipoViaje")]
        public string TipoViaje { get; set; }

        [JsonProperty("IdTipoServicio")]
        public string IdTipoServicio { get; set; }

        [JsonProperty("TipoTurismo")]
        public string TipoTurismo { get; set; }

        [JsonProperty("Descripcion")]
        public string Descripcion { get; set; }

        [JsonProperty("Contacto")]
        public string Contacto { get; set; }

        [JsonProperty("Telefono")]
        public string Telefono { get; set; }

        [JsonProperty("Observaciones")]
        public string Observaciones { get; set; }

        [JsonProperty("CantidadPasajeros")]
        public long CantidadPasajeros { get; set; }

        [JsonProperty("GastoAlojamiento")]
        public string GastoAlojamiento { get; set; }

        [JsonProperty("GastoComida")]
        public string GastoComida { get; set; }

        [JsonProperty("GastoResgUnidad")]
        public string GastoResgUnidad { get; set; }

        [JsonProperty("Servicio")]
        public string Servicio { get; set; }

        [JsonProperty("OrigenModificacion")]
        public string OrigenModificacion { get; set; }

        /// <summary>
        /// Only the exact value "S" is read as having a return leg. Any other value, null included,
        /// is treated as one-way by the properties below.
        /// </summary>
        [JsonProperty("IdaVuelta")]
        public string IdaVuelta { get; set; }

        [JsonProperty("CantCoches")]
        public long CantCoches { get; set; }

        [JsonProperty("CantButacas")]
        public long CantButacas { get; set; }

        [JsonProperty("Tripulacion")]
        public long Tripulacion { get; set; }

        [JsonProperty("IdExperiencia")]
        public long IdExperiencia { get; set; }

        [JsonProperty("Experiencia")]
        public string Experiencia { get; set; }

        [JsonProperty("IdAuxiliarABordo")]
        public long IdAuxiliarABordo { get; set; }

        [JsonProperty("TipoBus")]
        public string TipoBus { get; set; }

        [JsonProperty("Catering")]
        public string Catering { get; set; }

        [JsonProperty("IdEmpresa")]
        public long IdEmpresa { get; set; }

        [JsonProperty("IdBase")]
        public long IdBase { get; set; }

        [JsonProperty("IdEmpresaExplotadora")]
        public string IdEmpresaExplotadora { get; set; }

        [JsonProperty("IdPloteo")]
        public string IdPloteo { get; set; }

        [JsonProperty("Ploteo")]
        public string Ploteo { get; set; }

        [JsonProperty("AntiguedadMin")]
        public long AntiguedadMin { get; set; }

        [JsonProperty("Patente")]
        public string Patente { get; set; }

        [JsonProperty("Interno")]
        public string Interno { get; set; }

        /// <summary>
        /// Ignore keeps the legs out of the SQLite row, so they come only from JSON. The time and
        /// place properties below throw if Ida is null, or if Vuelta is null when IdaVuelta is "S".
        /// </summary>
        [Ignore]
        public Ida Ida { get; set; }

        [Ignore]
        public Vuelta Vuelta { get; set; }

        public class Driver
        {
            [JsonProperty("NOMBRE")]
            public string Nombre { get; set; }
            [JsonProperty("TELEFONO")]
            public string Telefono { get; set; }
        }

        /// <summary>
        /// Newtonsoft fills this private property because it carries JsonProperty. It holds the
        /// ParadasIda object, whose ITEM array is the stop list.
        /// </summary>
        [JsonProperty("ParadasIda")]
        private OVTravelStepsList _ParadasIda { get; set; }

        [JsonProperty("ParadasVuelta")]
        private OVTravelStepsList _ParadasVuelta { get; set; }

        [Ignore]
        public List<OVTravelStep> ListParadasIda
        {
            get
            {
                // A missing wrapper or array yields a new empty list on each call, so adding to
                // that list stores nothing; assign ListParadasIda to keep stops.
                if (_ParadasIda == null || _ParadasIda.item == null) return new List<OVTravelStep>();
                else return _ParadasIda.item;
            }
            set
            {
                // The setter always builds a fresh wrapper, so storing null here reads back as an
                // empty list.
                _ParadasIda = new OVTravelStepsList() { item = value };
            }
        }
        [Ignore]
        public List<OVTravelStep> ListParadasVuelta
        {
            get
            {
                if (_ParadasVuelta == null || _ParadasVuelta.item == null) return new List<OVTravelStep>();
                else return _ParadasVuelta.item;
            }
            set
            {
                _ParadasVuelta = new OVTravelStepsList() { item = value };
            }
        }

        private class OVTravelStepsList
        {
            [JsonProperty("ITEM")]
            public List<OVTravelStep> item { get; set; }
        }

        /// <summary>
        /// This private field is filled from the CONDUCTORES object, and Conductores unwraps its
        /// ITEM array.
        /// </summary>
        [JsonProperty("CONDUCTORES")]
        private DriversList _Conductores;

        private class DriversList
        {
            [JsonProperty("ITEM")]
            public List<Driver> item { get; set; }
        }

        [Ignore]
        public List<Driver> Conductores
        {
            get
            {
                // This uses the same empty-list fallback as the stop lists.
                if (_Conductores == null || _Conductores.item == null) return new List<Driver>();
                else return _Conductores.item;
            }
            set
            {
                _Conductores = new DriversList() { item = value };
            }
        }

        /// <summary>
        /// The drivers as JSON: the form they keep in the stored row, since SQLite holds no lists.
        /// </summary>
        [JsonIgnore]
        public string ConductoresJson
        {
            get { return JsonConvert.SerializeObject(Conductores); }
            // A null string stores a wrapper with no list, so Conductores then reads as empty and
            // the getter yields "[]" rather than null. Driver uses NOMBRE and TELEFONO keys, so
            // "[{\"NOMBRE\":\"A\"}]" reads back as one Driver named "A".
            set { Conductores = value == null ? null : JsonConvert.DeserializeObject<List<Driver>>(value); }
        }

        [Ignore]
        public DateTime StartTime
        {
            get
            {
                // The date and time are joined with a space, so they must read exactly as
                // zero-padded dd-MM-yyyy and HH:mm. A single-digit hour such as "8:30" makes
                // ParseExact throw FormatException.
                return DateTime.ParseExact(Ida.FechaInicioIda + " " + Ida.HoraInicioIda, "dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture);
            }
        }

        [Ignore]
        public string ReturnTime
        {
            get
            {
                if (IdaVuelta == "S")
                {
                    // The input uses the same strict format. The output has a month abbreviation
                    // and an unpadded hour such as "9:05", and because ToString uses the current
                    // culture, month names follow the device language.
                    return DateTime.ParseExact(Vuelta.FechaInicioVuelta + " " + Vuelta.HoraInicioVuelta, "dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture).ToString("dd-MMM-yyyy H:mm");
                }
                else
                {
                    // A one-way order never reads Vuelta here, so Vuelta may be null in that case.
                    return "NO HAY";
                }
            }
        }

        /// <summary>
        /// The places of the outbound leg, for example "Córdoba - Rosario".
        /// </summary>
        [Ignore]
        public string LocalesIda
        {
            get
            {
                return Ida.LocalidadInicioIda + " - " + Ida.LocalidadFinIda;
            }
        }

        [Ignore]
        public string LocalesVuelta
        {
            get
            {
                // Like ReturnTime, only "S" has a return leg; a one-way order shows nothing.
                if (IdaVuelta == "S")
                {
                    return Vuelta.LocalidadInicioVuelta + " - " + Vuelta.LocalidadFinVuelta;
                }
                else
                {
                    return "";
                }
            }
        }

        [Ignore]
        public DateTime EndTime
        {
            get
            {
                // A round trip ends when its return leg ends, and a one-way trip ends at the
                // outbound leg's end; both are parsed with the same strict format as StartTime.
                if (IdaVuelta == "S")
                {
                    return DateTime.ParseExact(Vuelta.FechaFinVuelta + " " + Vuelta.HoraFinVuelta, "dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture);
                }
                else
                {
                    return DateTime.ParseExact(Ida.FechaFinIda + " " + Ida.HoraFinIda, "dd-MM-yyyy HH:mm", CultureInfo.InvariantCulture);
                }
            }
        }
    }
}
