// Stand-in for the app's REST backend: the shape of the seed file (seed.json) the stand-in server
// starts from. Times are minutes relative to the server's start, so a driver always has a trip in
// the sign-in window whenever the server is started.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MimeRel.Server
{
    public sealed class Seed
    {
        public string HorasAntes { get; set; } = "0";
        public string HorasDespues { get; set; } = "0";
        public string TutorialLink { get; set; }
        public List<SeedUser> Users { get; set; } = new List<SeedUser>();
        public List<SeedPhone> Phones { get; set; } = new List<SeedPhone>();
        public List<SeedPoint> ChecklistTemplate { get; set; } = new List<SeedPoint>();
        public List<SeedBus> Buses { get; set; } = new List<SeedBus>();
        public List<SeedTrip> Trips { get; set; } = new List<SeedTrip>();
        public List<SeedOvOrder> OvOrders { get; set; } = new List<SeedOvOrder>();
        public List<SeedNews> News { get; set; } = new List<SeedNews>();
        public List<SeedChecklist> Checklists { get; set; } = new List<SeedChecklist>();

        static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        /// <summary>
        /// Reads the seed from the given file; without one, from seed.json beside the program, or
        /// from the copy embedded in the assembly when that file is missing.
        /// </summary>
        public static Seed Load(string file, out string source)
        {
            if (string.IsNullOrEmpty(file))
            {
                var beside = Path.Combine(System.AppContext.BaseDirectory, "seed.json");
                if (File.Exists(beside))
                {
                    file = beside;
                }
            }

            string text;
            if (!string.IsNullOrEmpty(file))
            {
                source = Path.GetFullPath(file);
                text = File.ReadAllText(file);
            }
            else
            {
                source = "(embedded seed.json)";
                using (var stream = typeof(Seed).Assembly.GetManifestResourceStream("MimeRel.Server.seed.json"))
                using (var reader = new StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
            }

            return JsonSerializer.Deserialize<Seed>(text, Options);
        }
    }

    public sealed class SeedUser
    {
        public string DNI { get; set; }
        public string Password { get; set; }
        public string Legajo { get; set; }
        public string Nombre { get; set; }
        public string Telefono { get; set; }
        /// <summary>"conductor" (default), "soporte" (login answers "4") or "operador" ("5").</summary>
        public string Rol { get; set; }
        public bool MustChangePassword { get; set; }
    }

    public sealed class SeedPhone
    {
        public string Name { get; set; }
        public string Number { get; set; }
    }

    public sealed class SeedPoint
    {
        public int IdPunto { get; set; }
        public string Punto { get; set; }
        public int? Orden { get; set; }
    }

    public sealed class SeedBus
    {
        public string IdCoche { get; set; }
        public string Dominio { get; set; }
        public string Interno { get; set; }
    }

    public sealed class SeedTrip
    {
        public string IdViaje { get; set; }
        public string Viaje { get; set; }
        public string Origen { get; set; }
        public string Destino { get; set; }
        public int SaleMin { get; set; }
        public int LlegaMin { get; set; }
        /// <summary>Set for an OV trip: its times come from the order's legs.</summary>
        public long? OrdenDeViaje { get; set; }
        public List<SeedCrew> Tripulacion { get; set; } = new List<SeedCrew>();
        public List<string> Coches { get; set; } = new List<string>();
        public List<SeedStop> Paradas { get; set; } = new List<SeedStop>();
        public List<SeedSeat> Butacas { get; set; } = new List<SeedSeat>();
        public List<SeedCatering> Catering { get; set; } = new List<SeedCatering>();
        public SeedCnrt Cnrt { get; set; }
    }

    public sealed class SeedCrew
    {
        public string Legajo { get; set; }
        public string Notificado { get; set; }
    }

    public sealed class SeedStop
    {
        public int StopId { get; set; }
        public string Nombre { get; set; }
        public int Min { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
    }

    public sealed class SeedSeat
    {
        public int Butaca { get; set; }
        public string Serie { get; set; }
        public string Boleto { get; set; }
        public string Documento { get; set; }
        public string Nombre { get; set; }
        public string Apellido { get; set; }
        public string Telefono { get; set; }
        public string Email { get; set; }
        /// <summary>StopId where the passenger boards.</summary>
        public int? Sube { get; set; }
        /// <summary>StopId where the passenger gets off.</summary>
        public int? Baja { get; set; }
        public string Catering { get; set; }
        public string Observaciones { get; set; }
        /// <summary>0 = not validated yet, 1 = by QR, 2 = by DNI.</summary>
        public int TipoValidacion { get; set; }
        public List<SeedTag> Equipajes { get; set; } = new List<SeedTag>();

        public bool Occupied => !string.IsNullOrEmpty(Boleto) && Boleto != "0";
    }

    public sealed class SeedTag
    {
        public string Equipaje { get; set; }
        /// <summary>"mano" or "bodega".</summary>
        public string Tipo { get; set; }
    }

    public sealed class SeedCatering
    {
        public string TipoServicio { get; set; }
        public string Categoria { get; set; }
        public string Servicio { get; set; }
        public int Min { get; set; }
        public string LocalidadSirve { get; set; }
        public string LocalidadSuministro { get; set; }
    }

    public sealed class SeedCnrt
    {
        public string IdViajeCNRT { get; set; }
        public string ImageQR { get; set; }
    }

    public sealed class SeedOvOrder
    {
        public long OrdenDeViaje { get; set; }
        /// <summary>Order fields passed through as they are (keys of the app's OVTravel).</summary>
        public JsonObject Datos { get; set; }
        public SeedLeg Ida { get; set; }
        public SeedLeg Vuelta { get; set; }
        public List<SeedOvStop> ParadasIda { get; set; } = new List<SeedOvStop>();
        public List<SeedOvStop> ParadasVuelta { get; set; } = new List<SeedOvStop>();
    }

    public sealed class SeedLeg
    {
        public string IdTraza { get; set; }
        public string LocalidadInicio { get; set; }
        public string LocalidadFin { get; set; }
        public long IdLocalidadInicio { get; set; }
        public long IdLocalidadFin { get; set; }
        public long Kms { get; set; }
        public int InicioMin { get; set; }
        public int FinMin { get; set; }
    }

    public sealed class SeedOvStop
    {
        public string Nombre { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
    }

    public sealed class SeedNews
    {
        public string Dominio { get; set; }
        public int DiasAtras { get; set; }
        public string Hora { get; set; }
        public string Usuario { get; set; }
        public string Sector { get; set; }
        public string Texto { get; set; }
    }

    public sealed class SeedChecklist
    {
        public string IdViaje { get; set; }
        public string IdCoche { get; set; }
        public string IdEmpleado { get; set; }
        public List<SeedResult> Puntos { get; set; } = new List<SeedResult>();
    }

    public sealed class SeedResult
    {
        public int IdPunto { get; set; }
        public int? Resultado { get; set; }
        public int? Solucionado { get; set; }
    }
}
