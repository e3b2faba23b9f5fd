// Stand-in for the app's REST backend: the server's data and rules, kept in memory for the run and
// computed from the seed file (users and passwords, trips per driver, stops, route sheets, ticket
// validation, luggage, buses, checklists, fault reports, OV orders, catering, phones, CNRT).
// Every operation answers with a status code and the JSON body the app reads (keys as the app's
// models declare them).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace MimeRel.Server
{
    /// <summary>An HTTP answer: status code and a body serialized as JSON (null = empty body).</summary>
    public sealed class Reply
    {
        public int Status { get; }
        public object Body { get; }

        public Reply(int status, object body)
        {
            Status = status;
            Body = body;
        }
    }

    public sealed class Store
    {
        const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss";
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        readonly object gate = new object();
        readonly Seed seed;

        /// <summary>The moment every seed time is relative to (the server's start, to the minute).</summary>
        public DateTime Anchor { get; }

        // Stored checklists keyed by IdViaje + "|" + IdCoche.
        readonly Dictionary<string, StoredChecklist> checklists = new Dictionary<string, StoredChecklist>();
        // Fault report rows per vehicle (normalized Dominio), oldest first; reports counts the POSTs.
        readonly List<StoredNews> news = new List<StoredNews>();
        int reports;

        public Store(Seed seed, DateTime anchor)
        {
            this.seed = seed;
            Anchor = anchor;

            foreach (var n in seed.News)
            {
                news.Add(new StoredNews
                {
                    Dominio = NormDominio(n.Dominio),
                    When = anchor.Date.AddDays(-n.DiasAtras),
                    Hora = n.Hora,
                    Usuario = n.Usuario,
                    Sector = n.Sector,
                    Texto = n.Texto,
                });
            }

            foreach (var c in seed.Checklists)
            {
                var stored = new StoredChecklist { IdViaje = c.IdViaje, IdCoche = c.IdCoche, IdEmpleado = c.IdEmpleado };
                foreach (var p in c.Puntos)
                {
                    stored.Puntos.Add(new StoredPoint { IdPunto = p.IdPunto, Resultado = p.Resultado, Solucionado = p.Solucionado });
                }
                checklists[c.IdViaje + "|" + c.IdCoche] = stored;
            }
        }

        // ------------------------------------------------------------------ users

        /// <summary>POST usuario: CodAccion "1" login, "2" forgotten password, "3" change password.</summary>
        public Reply Usuario(JsonObject body)
        {
            if (body == null)
            {
                return new Reply(400, new { Message = "The request is invalid.", MessageDetail = "Falta el cuerpo JSON del usuario" });
            }

            var accion = Str(body, "CodAccion")?.Trim();
            var dni = Str(body, "DNI")?.Trim();
            var password = Str(body, "Password");

            lock (gate)
            {
                var user = FindUserByDni(dni);
                switch (accion)
                {
                    case "1":
                        if (user == null)
                            return UserReply(accion, dni, null, "7", "El DNI ingresado no corresponde a un usuario registrado");
                        if (!string.Equals(user.Password, password, StringComparison.Ordinal))
                            return UserReply(accion, dni, null, "6", "Usuario o contraseña incorrectos");
                        if (user.MustChangePassword)
                            return UserReply(accion, dni, user, "1", "Debe cambiar su contraseña antes de ingresar");
                        return UserReply(accion, dni, user, LoginCode(user), "Bienvenido/a " + user.Nombre);

                    case "2":
                        if (user == null)
                            return UserReply(accion, dni, null, "7", "El DNI ingresado no corresponde a un usuario registrado");
                        return UserReply(accion, dni, null, "2", "Se envió un correo con las instrucciones para restablecer la contraseña");

                    case "3":
                        if (user == null)
                            return UserReply(accion, dni, null, "7", "El DNI ingresado no corresponde a un usuario registrado");
                        if (string.IsNullOrWhiteSpace(password))
                            return UserReply(accion, dni, null, "8", "La nueva contraseña no puede estar vacía");
                        if (string.Equals(user.Password, password, StringComparison.Ordinal))
                            return UserReply(accion, dni, null, "8", "La nueva contraseña debe ser distinta de la anterior");
                        user.Password = password;
                        user.MustChangePassword = false;
                        return UserReply(accion, dni, null, "3", "La contraseña se cambió correctamente");

                    default:
                        return new Reply(400, new { Message = "The request is invalid.", MessageDetail = "CodAccion desconocido: " + accion });
                }
            }
        }

        static string LoginCode(SeedUser user)
        {
            switch ((user.Rol ?? "").Trim().ToLowerInvariant())
            {
                case "soporte":
                    return "4";
                case "operador":
                    return "5";
                default:
                    return "0";
            }
        }

        Reply UserReply(string accion, string dni, SeedUser user, string codResp, string descripcion)
        {
            return new Reply(200, new
            {
                Item = new
                {
                    CodAccion = accion,
                    DNI = user != null ? user.DNI : dni,
                    Legajo = user?.Legajo,
                    Nombre = user?.Nombre,
                    CodResp = codResp,
                    Descripcion = descripcion,
                },
                HorasAntes = seed.HorasAntes,
                HorasDespues = seed.HorasDespues,
            });
        }

        SeedUser FindUserByDni(string dni)
        {
            var key = NormDoc(dni);
            if (key.Length == 0)
                return null;
            return seed.Users.FirstOrDefault(u => NormDoc(u.DNI) == key);
        }

        SeedUser FindUserByLegajo(string legajo)
        {
            legajo = legajo?.Trim();
            return seed.Users.FirstOrDefault(u => string.Equals(u.Legajo, legajo, StringComparison.OrdinalIgnoreCase));
        }

        static bool IsDriver(SeedUser user)
        {
            var rol = (user.Rol ?? "").Trim().ToLowerInvariant();
            return rol != "soporte" && rol != "operador";
        }

        /// <summary>GET /yag/conductores/search?DNI=: the driver with that document.</summary>
        public Reply SearchDriver(string dni)
        {
            if (string.IsNullOrWhiteSpace(dni))
                return new Reply(400, new { Message = "The request is invalid.", MessageDetail = "Falta el parámetro DNI" });

            lock (gate)
            {
                var user = FindUserByDni(dni);
                if (user == null || !IsDriver(user))
                    return new Reply(404, new { Message = "No se encontró el conductor.", MessageDetail = "No hay un conductor con DNI " + dni.Trim() });

                return new Reply(200, new[] { new { IdEmpleado = user.Legajo, Empleado = user.Nombre } });
            }
        }

        // ------------------------------------------------------------------ trips

        DateTime At(int minutes) => Anchor.AddMinutes(minutes);

        SeedOvOrder FindOrder(long id) => seed.OvOrders.FirstOrDefault(o => o.OrdenDeViaje == id);

        DateTime TripStart(SeedTrip trip)
        {
            var order = trip.OrdenDeViaje.HasValue ? FindOrder(trip.OrdenDeViaje.Value) : null;
            return order?.Ida != null ? At(order.Ida.InicioMin) : At(trip.SaleMin);
        }

        DateTime TripEnd(SeedTrip trip)
        {
            var order = trip.OrdenDeViaje.HasValue ? FindOrder(trip.OrdenDeViaje.Value) : null;
            if (order != null)
            {
                var leg = order.Vuelta ?? order.Ida;
                if (leg != null)
                    return At(leg.FinMin);
            }
            return At(trip.LlegaMin);
        }

        SeedTrip FindTripByNumber(string viaje)
        {
            viaje = viaje?.Trim();
            if (string.IsNullOrEmpty(viaje))
                return null;
            return seed.Trips.FirstOrDefault(t => string.Equals(t.Viaje, viaje, StringComparison.OrdinalIgnoreCase));
        }

        SeedTrip FindTripById(string idViaje)
        {
            idViaje = idViaje?.Trim();
            if (string.IsNullOrEmpty(idViaje))
                return null;
            return seed.Trips.FirstOrDefault(t => string.Equals(t.IdViaje, idViaje, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>GET /yag/viajes/tripulacion/search?IdEmpleado=: every trip the employee is crew of.</summary>
        public Reply TripsOfEmployee(string legajo)
        {
            lock (gate)
            {
                legajo = legajo?.Trim();
                var list = seed.Trips
                    .Select(t => new { Trip = t, Crew = t.Tripulacion.FirstOrDefault(c => string.Equals(c.Legajo, legajo, StringComparison.OrdinalIgnoreCase)) })
                    .Where(x => x.Crew != null)
                    .OrderBy(x => TripStart(x.Trip))
                    .Select(x => new
                    {
                        IdViaje = x.Trip.IdViaje,
                        Viaje = x.Trip.Viaje,
                        Notificado = x.Crew.Notificado,
                        FechaSale = TripStart(x.Trip).ToString(DateTimeFormat, Inv),
                        FechaLlega = TripEnd(x.Trip).ToString(DateTimeFormat, Inv),
                        DescripcionLocalidadOrigen = x.Trip.Origen,
                        DescripcionLocalidadDestino = x.Trip.Destino,
                    })
                    .ToList();
                return new Reply(200, list);
            }
        }

        static Reply TripNotFound(string viaje)
        {
            return new Reply(404, new { message = "Viaje " + (viaje ?? "") + " inexistente" });
        }

        /// <summary>GET viaje?idviaje=: the stops of a trip, with boarding and leaving counts from its route sheet.</summary>
        public Reply Stops(string viaje)
        {
            lock (gate)
            {
                var trip = FindTripByNumber(viaje);
                if (trip == null || trip.Paradas.Count == 0)
                    return TripNotFound(viaje);

                var steps = trip.Paradas.OrderBy(p => p.Min).Select(stop =>
                {
                    var leaving = trip.Butacas.Where(s => s.Occupied && s.Baja == stop.StopId).OrderBy(s => s.Butaca).ToList();
                    return new
                    {
                        StopId = stop.StopId,
                        StopName = stop.Nombre,
                        Hour = At(stop.Min).ToString("HH:mm", Inv),
                        BoardingPassengers = trip.Butacas.Count(s => s.Occupied && s.Sube == stop.StopId),
                        DescendPassengers = leaving.Count,
                        // The seats whose passengers get off here (the app shows "Bajan: {0}").
                        Ocu = leaving.Count > 0 ? string.Join(", ", leaving.Select(s => s.Butaca.ToString(Inv))) : null,
                        Latitude = stop.Latitud,
                        Longitude = stop.Longitud,
                    };
                }).ToList();
                return new Reply(200, steps);
            }
        }

        string StopName(SeedTrip trip, int? stopId)
        {
            return trip.Paradas.FirstOrDefault(p => p.StopId == stopId)?.Nombre;
        }

        /// <summary>GET hoja_ruta?idviaje=: the route sheet, one row per seat ("0" = empty seat).</summary>
        public Reply RouteSheet(string viaje)
        {
            lock (gate)
            {
                var trip = FindTripByNumber(viaje);
                if (trip == null || trip.Butacas.Count == 0)
                    return TripNotFound(viaje);

                var rows = trip.Butacas.OrderBy(s => s.Butaca).Select(s =>
                {
                    if (!s.Occupied)
                    {
                        return new
                        {
                            idbutaca = s.Butaca.ToString(Inv),
                            estado = "LIBRE",
                            serie = "",
                            boleto = "0",
                            documento = "",
                            nombre = "",
                            apellido = "",
                            telefono = "",
                            email = "",
                            origen = "",
                            destino = "",
                            hora = "",
                            catering = "",
                            observaciones = "",
                            tipo_validacion = (int?)0,
                            tickets = new object[0],
                        };
                    }
                    var boards = trip.Paradas.FirstOrDefault(p => p.StopId == s.Sube);
                    return new
                    {
                        idbutaca = s.Butaca.ToString(Inv),
                        estado = s.TipoValidacion != 0 ? "EMBARCADO" : "VENDIDO",
                        serie = s.Serie ?? "",
                        boleto = s.Boleto,
                        documento = s.Documento ?? "",
                        nombre = s.Nombre ?? "",
                        apellido = s.Apellido ?? "",
                        telefono = s.Telefono ?? "",
                        email = s.Email ?? "",
                        origen = StopName(trip, s.Sube) ?? "",
                        destino = StopName(trip, s.Baja) ?? "",
                        hora = boards != null ? At(boards.Min).ToString("HH:mm", Inv) : "",
                        catering = s.Catering ?? "",
                        observaciones = s.Observaciones ?? "",
                        tipo_validacion = (int?)s.TipoValidacion,
                        tickets = s.Equipajes.Select(t => (object)new { ticket = t.Equipaje, tipo_ticket = TicketType(t.Tipo) }).ToArray(),
                    };
                }).ToList();
                return new Reply(200, rows);
            }
        }

        /// <summary>GET pasajeros_paradas?idparada=&idviaje=: passengers boarding ("S") or leaving ("B") at a stop.</summary>
        public Reply StopPassengers(string viaje, string idParada)
        {
            lock (gate)
            {
                var trip = FindTripByNumber(viaje);
                if (trip == null)
                    return TripNotFound(viaje);

                int stopId;
                if (!int.TryParse(idParada, NumberStyles.Integer, Inv, out stopId) || trip.Paradas.All(p => p.StopId != stopId))
                    return new Reply(404, new { message = "La parada " + idParada + " no pertenece al viaje " + trip.Viaje });

                var list = trip.Butacas
                    .Where(s => s.Occupied && (s.Sube == stopId || s.Baja == stopId))
                    .OrderBy(s => s.Butaca)
                    .Select(s => new
                    {
                        NroSerie = s.Serie,
                        IdBoleto = s.Boleto,
                        Butaca = s.Butaca.ToString(Inv),
                        Boleto = s.Serie + "-" + s.Boleto,
                        Observaciones = s.Observaciones,
                        Embarcado = s.TipoValidacion != 0,
                        SubeBaja = s.Sube == stopId ? "S" : "B",
                    })
                    .ToList();
                return new Reply(200, list);
            }
        }

        /// <summary>GET catering?idviaje=: the trip's services; Cantidad counts the seats that ordered each.</summary>
        public Reply Catering(string viaje)
        {
            lock (gate)
            {
                var trip = FindTripByNumber(viaje);
                if (trip == null)
                    return TripNotFound(viaje);

                var list = trip.Catering.Select(c => new
                {
                    TipoServicio = c.TipoServicio,
                    Categoria = c.Categoria,
                    Servicio = c.Servicio,
                    Cantidad = trip.Butacas.Count(s => s.Occupied && string.Equals(s.Catering, c.Servicio, StringComparison.OrdinalIgnoreCase)).ToString(Inv),
                    FechaHora = At(c.Min).ToString("dd/MM/yyyy HH:mm", Inv),
                    LocalidadSirve = c.LocalidadSirve,
                    LocalidadSuministro = c.LocalidadSuministro,
                    Timestamp = At(c.Min).ToString(DateTimeFormat, Inv),
                }).ToList();
                return new Reply(200, list);
            }
        }

        /// <summary>GET hoja_ruta_cnrt?idviaje=: the trip's CNRT record; 404 {"message"} when it has none.</summary>
        public Reply Cnrt(string viaje)
        {
            lock (gate)
            {
                var trip = FindTripByNumber(viaje);
                if (trip == null)
                    return new Reply(404, new { message = "Viaje " + (viaje ?? "") + " inexistente" });
                if (trip.Cnrt == null || string.IsNullOrEmpty(trip.Cnrt.IdViajeCNRT))
                    return new Reply(404, new { message = "El viaje " + trip.Viaje + " no tiene registro CNRT" });
                return new Reply(200, new { IdViajeCNRT = trip.Cnrt.IdViajeCNRT, ImageQR = trip.Cnrt.ImageQR });
            }
        }

        /// <summary>GET ordenViajeArchivo?idOrdenViaje=: an OV order under "Item"; 404 when unknown.</summary>
        public Reply OvOrder(string idOrden)
        {
            lock (gate)
            {
                long id;
                var order = long.TryParse(idOrden?.Trim(), NumberStyles.Integer, Inv, out id) ? FindOrder(id) : null;
                if (order == null)
                    return new Reply(404, new { message = "Orden de viaje " + (idOrden ?? "") + " inexistente" });

                var item = order.Datos != null ? (JsonObject)order.Datos.DeepClone() : new JsonObject();
                item["OrdenDeViaje"] = order.OrdenDeViaje;
                item["IdaVuelta"] = order.Vuelta != null ? "S" : "N";

                var trip = seed.Trips.FirstOrDefault(t => t.OrdenDeViaje == order.OrdenDeViaje);
                var buses = trip != null ? trip.Coches.Select(FindBus).Where(b => b != null).ToList() : new List<SeedBus>();
                var crew = trip != null ? trip.Tripulacion.Select(c => FindUserByLegajo(c.Legajo)).Where(u => u != null).ToList() : new List<SeedUser>();
                item["CantCoches"] = buses.Count;
                item["Tripulacion"] = crew.Count;
                item["Patente"] = buses.Count > 0 ? buses[0].Dominio : "";
                item["Interno"] = buses.Count > 0 ? buses[0].Interno : "";

                if (order.Ida != null)
                {
                    item["Ida"] = OvLeg(order.Ida, "Ida");
                }
                if (order.Vuelta != null)
                {
                    item["Vuelta"] = OvLeg(order.Vuelta, "Vuelta");
                }
                item["ParadasIda"] = OvStops(order.ParadasIda);
                item["ParadasVuelta"] = OvStops(order.ParadasVuelta);

                var drivers = new JsonArray();
                foreach (var u in crew)
                {
                    drivers.Add(new JsonObject { ["NOMBRE"] = u.Nombre, ["TELEFONO"] = u.Telefono });
                }
                item["CONDUCTORES"] = new JsonObject { ["ITEM"] = drivers };

                return new Reply(200, new JsonObject { ["Item"] = item });
            }
        }

        /// <summary>One leg of an OV order; its keys end with the leg's name ("Ida" or "Vuelta").</summary>
        JsonObject OvLeg(SeedLeg leg, string name)
        {
            return new JsonObject
            {
                ["IdTraza" + name] = leg.IdTraza,
                ["LocalidadInicio" + name] = leg.LocalidadInicio,
                ["LocalidadFin" + name] = leg.LocalidadFin,
                ["IdLocalidadInicio" + name] = leg.IdLocalidadInicio,
                ["IdLocalidadFin" + name] = leg.IdLocalidadFin,
                ["Kms" + name] = leg.Kms,
                ["FechaInicio" + name] = At(leg.InicioMin).ToString("dd-MM-yyyy", Inv),
                ["HoraInicio" + name] = At(leg.InicioMin).ToString("HH:mm", Inv),
                ["FechaFin" + name] = At(leg.FinMin).ToString("dd-MM-yyyy", Inv),
                ["HoraFin" + name] = At(leg.FinMin).ToString("HH:mm", Inv),
                ["Duracion" + name] = (long)(leg.FinMin - leg.InicioMin),
            };
        }

        static JsonObject OvStops(List<SeedOvStop> stops)
        {
            var array = new JsonArray();
            foreach (var s in stops ?? new List<SeedOvStop>())
            {
                array.Add(new JsonObject { ["NOMBRE"] = s.Nombre, ["LATITUD"] = s.Latitud, ["LONGITUD"] = s.Longitud });
            }
            return new JsonObject { ["ITEM"] = array };
        }

        // ------------------------------------------------------------------ ticket validation

        static Reply Validation(int status, bool ok, string message, bool? previously)
        {
            return new Reply(status, new { status = ok, message = message, validadoPreviamente = previously });
        }

        /// <summary>
        /// GET boleto: tipo 0 checks serie + boleto against the trip's route sheet, tipo 1 checks the
        /// document. The first validation of a seat answers validadoPreviamente=false, later ones true.
        /// A rejection is a 4xx carrying the same {status:false,message} body.
        /// </summary>
        public Reply ValidateTicket(string tipo, string viaje, string serie, string boleto, string documento)
        {
            lock (gate)
            {
                var trip = FindTripByNumber(viaje);
                if (trip == null)
                    return Validation(404, false, "El viaje " + (viaje ?? "") + " no existe", null);

                var byDocument = (tipo ?? "").Trim() == "1" || (string.IsNullOrEmpty(tipo) && !string.IsNullOrEmpty(documento));
                SeedSeat seat;
                if (!byDocument)
                {
                    serie = serie?.Trim();
                    boleto = boleto?.Trim();
                    if (string.IsNullOrEmpty(serie) || string.IsNullOrEmpty(boleto))
                        return Validation(400, false, "Faltan la serie o el número del boleto", null);

                    seat = trip.Butacas.FirstOrDefault(s => s.Occupied
                        && string.Equals(s.Serie?.Trim(), serie, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(s.Boleto?.Trim(), boleto, StringComparison.Ordinal));
                    if (seat == null)
                        return Validation(404, false, "El boleto " + serie + "-" + boleto + " no figura en la hoja de ruta del viaje " + trip.Viaje, null);
                }
                else
                {
                    var doc = NormDoc(documento);
                    if (doc.Length == 0)
                        return Validation(400, false, "Falta el número de documento", null);

                    seat = trip.Butacas.FirstOrDefault(s => s.Occupied && NormDoc(s.Documento) == doc);
                    if (seat == null)
                        return Validation(404, false, "El documento " + documento.Trim() + " no figura en la hoja de ruta del viaje " + trip.Viaje, null);
                }

                var previously = seat.TipoValidacion != 0;
                if (!previously)
                    seat.TipoValidacion = byDocument ? 2 : 1;

                var who = (seat.Apellido + ", " + seat.Nombre).ToUpperInvariant();
                return Validation(200, true, "Butaca " + seat.Butaca.ToString(Inv) + ": " + who, previously);
            }
        }

        // ------------------------------------------------------------------ luggage

        static int TicketType(string tipo) => IsHand(tipo) ? 1 : 2;

        static bool IsHand(string tipo) => string.Equals(tipo?.Trim(), "mano", StringComparison.OrdinalIgnoreCase);

        SeedSeat FindSeatByTicket(string serie, string boleto, out SeedTrip trip)
        {
            serie = serie?.Trim();
            boleto = boleto?.Trim();
            foreach (var t in seed.Trips)
            {
                var seat = t.Butacas.FirstOrDefault(s => s.Occupied
                    && string.Equals(s.Serie?.Trim(), serie, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(s.Boleto?.Trim(), boleto, StringComparison.Ordinal));
                if (seat != null)
                {
                    trip = t;
                    return seat;
                }
            }
            trip = null;
            return null;
        }

        static Reply LuggageRefused(string message)
        {
            return new Reply(400, new { estado = "rechazado", message = message });
        }

        /// <summary>
        /// POST equipajes_index: adds a luggage tag to a ticket. Refused (400, estado "rechazado")
        /// when the ticket is in no route sheet, the type is neither "mano" nor "bodega", or the tag
        /// already belongs to another ticket. The same tag on the same ticket again changes nothing.
        /// </summary>
        public Reply AddLuggage(JsonObject body)
        {
            if (body == null)
                return LuggageRefused("Falta el cuerpo JSON del equipaje");

            var serie = Str(body, "serie")?.Trim();
            var boleto = Str(body, "boleto")?.Trim();
            var tipo = Str(body, "tipo_equipaje")?.Trim();
            var tag = Str(body, "equipaje")?.Trim();

            lock (gate)
            {
                if (string.IsNullOrEmpty(tag))
                    return LuggageRefused("Falta el código del equipaje");
                if (!string.Equals(tipo, "mano", StringComparison.OrdinalIgnoreCase) && !string.Equals(tipo, "bodega", StringComparison.OrdinalIgnoreCase))
                    return LuggageRefused("Tipo de equipaje desconocido: " + tipo);

                SeedTrip trip;
                var seat = FindSeatByTicket(serie, boleto, out trip);
                if (seat == null)
                    return LuggageRefused("El boleto " + serie + "-" + boleto + " no figura en ninguna hoja de ruta");

                foreach (var t in seed.Trips)
                {
                    foreach (var s in t.Butacas)
                    {
                        if (s != seat && s.Equipajes.Any(e => string.Equals(e.Equipaje, tag, StringComparison.OrdinalIgnoreCase)))
                            return LuggageRefused("El equipaje " + tag + " ya está asignado al boleto " + s.Serie + "-" + s.Boleto);
                    }
                }

                var existing = seat.Equipajes.FirstOrDefault(e => string.Equals(e.Equipaje, tag, StringComparison.OrdinalIgnoreCase));
                if (existing != null)
                {
                    existing.Tipo = tipo.ToLowerInvariant();
                    return new Reply(200, new { estado = "registrado" });
                }

                seat.Equipajes.Add(new SeedTag { Equipaje = tag, Tipo = tipo.ToLowerInvariant() });
                return new Reply(200, new { estado = "guardado" });
            }
        }

        /// <summary>GET equipajes_search?NroSerie=&IdBoleto=: the ticket's luggage; 404 when it has none.</summary>
        public Reply SearchLuggage(string serie, string boleto)
        {
            lock (gate)
            {
                SeedTrip trip;
                var seat = FindSeatByTicket(serie, boleto, out trip);
                if (seat == null)
                    return new Reply(404, new { message = "El boleto " + serie + "-" + boleto + " no figura en ninguna hoja de ruta" });
                if (seat.Equipajes.Count == 0)
                    return new Reply(404, new { message = "El boleto " + seat.Serie + "-" + seat.Boleto + " no tiene equipaje" });

                var list = seat.Equipajes.Select(e => new
                {
                    NroSerie = seat.Serie,
                    IdBoleto = seat.Boleto,
                    IdTipoEquipaje = IsHand(e.Tipo) ? "1" : "2",
                    Equipaje = e.Equipaje,
                }).ToList();
                return new Reply(200, list);
            }
        }

        // ------------------------------------------------------------------ buses, checklists, fault reports

        SeedBus FindBus(string idCoche)
        {
            idCoche = idCoche?.Trim();
            return seed.Buses.FirstOrDefault(b => string.Equals(b.IdCoche, idCoche, StringComparison.OrdinalIgnoreCase));
        }

        SeedBus FindBusByDominio(string dominio)
        {
            var key = NormDominio(dominio);
            return key.Length == 0 ? null : seed.Buses.FirstOrDefault(b => NormDominio(b.Dominio) == key);
        }

        static Reply NotFound(string message, string detail = null)
        {
            return new Reply(404, new { Message = message, MessageDetail = detail ?? message });
        }

        static Reply BadRequest(string detail)
        {
            return new Reply(400, new { Message = "The request is invalid.", MessageDetail = detail });
        }

        /// <summary>GET /yag/viajes/search?IdViaje=: the buses of a trip; 404 when it has none.</summary>
        public Reply BusesOfTrip(string idViaje)
        {
            lock (gate)
            {
                var trip = FindTripById(idViaje);
                if (trip == null)
                    return NotFound("Viaje " + (idViaje ?? "") + " inexistente");

                var list = trip.Coches.Select(FindBus).Where(b => b != null).Select(b => new
                {
                    IdCoche = b.IdCoche,
                    Dominio = b.Dominio,
                    InternoDominio = b.Interno + " - " + NormDominio(b.Dominio),
                }).ToList();
                if (list.Count == 0)
                    return NotFound("El viaje " + trip.IdViaje + " no tiene vehículos asociados");
                return new Reply(200, list);
            }
        }

        /// <summary>GET /yag/inspecciones/search: the checklist template.</summary>
        public Reply ChecklistTemplate()
        {
            lock (gate)
            {
                var list = seed.ChecklistTemplate.Select(p => new { IdPunto = p.IdPunto, Punto = p.Punto, Orden = p.Orden }).ToList();
                return new Reply(200, list);
            }
        }

        object ChecklistJson(StoredChecklist c)
        {
            return new
            {
                IdViaje = c.IdViaje,
                IdCoche = c.IdCoche,
                IdEmpleado = c.IdEmpleado,
                Empleado = FindUserByLegajo(c.IdEmpleado)?.Nombre ?? c.IdEmpleado,
                Puntos = c.Puntos.Select(p => PointJson(c, p, c.IdEmpleado)).ToList(),
            };
        }

        object PointJson(StoredChecklist c, StoredPoint p, string idEmpleado)
        {
            var template = seed.ChecklistTemplate.FirstOrDefault(t => t.IdPunto == p.IdPunto);
            return new
            {
                IdPunto = p.IdPunto,
                Punto = template?.Punto,
                Orden = template?.Orden,
                Resultado = p.Resultado,
                Solucionado = p.Solucionado,
                IdViaje = c.IdViaje,
                IdCoche = c.IdCoche,
                IdEmpleado = idEmpleado,
            };
        }

        /// <summary>GET /yag/viajes/inspecciones/search?IdViaje=&Dominio=: the stored checklist; 404 when none.</summary>
        public Reply FindChecklist(string idViaje, string dominio)
        {
            lock (gate)
            {
                var trip = FindTripById(idViaje);
                if (trip == null)
                    return NotFound("Viaje " + (idViaje ?? "") + " inexistente");
                var bus = FindBusByDominio(dominio);
                if (bus == null || !trip.Coches.Contains(bus.IdCoche))
                    return NotFound("El vehículo " + (dominio ?? "") + " no pertenece al viaje " + trip.IdViaje);

                StoredChecklist c;
                if (!checklists.TryGetValue(trip.IdViaje + "|" + bus.IdCoche, out c))
                    return NotFound("No hay inspección del vehículo " + NormDominio(bus.Dominio) + " para el viaje " + trip.IdViaje);
                return new Reply(200, ChecklistJson(c));
            }
        }

        /// <summary>POST /yag/viajes/inspecciones: stores a complete checklist of a trip's bus (one per trip and bus).</summary>
        public Reply SaveChecklist(JsonObject body)
        {
            if (body == null)
                return BadRequest("Falta el cuerpo JSON de la inspección");

            lock (gate)
            {
                var trip = FindTripById(Str(body, "IdViaje"));
                if (trip == null)
                    return NotFound("Viaje " + Str(body, "IdViaje") + " inexistente");
                var bus = FindBus(Str(body, "IdCoche"));
                if (bus == null || !trip.Coches.Contains(bus.IdCoche))
                    return BadRequest("El coche " + Str(body, "IdCoche") + " no pertenece al viaje " + trip.IdViaje);
                var employee = FindUserByLegajo(Str(body, "IdEmpleado"));
                if (employee == null)
                    return BadRequest("Empleado " + Str(body, "IdEmpleado") + " inexistente");

                var key = trip.IdViaje + "|" + bus.IdCoche;
                if (checklists.ContainsKey(key))
                    return new Reply(409, new { Message = "La inspección ya existe.", MessageDetail = "El vehículo " + NormDominio(bus.Dominio) + " ya tiene inspección para el viaje " + trip.IdViaje });

                var rows = Get(body, "Row") as JsonArray ?? Get(body, "Puntos") as JsonArray;
                if (rows == null || rows.Count == 0)
                    return BadRequest("La inspección no tiene puntos");

                var stored = new StoredChecklist { IdViaje = trip.IdViaje, IdCoche = bus.IdCoche, IdEmpleado = employee.Legajo };
                foreach (var node in rows)
                {
                    var row = node as JsonObject;
                    var idPunto = Int(row, "IdPunto");
                    var resultado = Int(row, "Resultado");
                    if (idPunto == null || seed.ChecklistTemplate.All(t => t.IdPunto != idPunto))
                        return BadRequest("Punto de inspección desconocido: " + Str(row, "IdPunto"));
                    if (resultado == null)
                        return BadRequest("El punto " + idPunto + " no tiene resultado");
                    if (stored.Puntos.Any(p => p.IdPunto == idPunto))
                        return BadRequest("El punto " + idPunto + " está repetido");
                    stored.Puntos.Add(new StoredPoint { IdPunto = idPunto.Value, Resultado = resultado, Solucionado = resultado == 0 ? null : Int(row, "Solucionado") });
                }
                var missing = seed.ChecklistTemplate.Where(t => t.Orden != null && stored.Puntos.All(p => p.IdPunto != t.IdPunto)).ToList();
                if (missing.Count > 0)
                    return BadRequest("Faltan puntos de la inspección: " + string.Join(", ", missing.Select(m => m.Punto)));

                checklists[key] = stored;
                return new Reply(201, ChecklistJson(stored));
            }
        }

        /// <summary>PUT /yag/viajes/inspecciones: marks a failed point of a stored checklist as solved.</summary>
        public Reply FixChecklistPoint(JsonObject body)
        {
            if (body == null)
                return BadRequest("Falta el cuerpo JSON del punto");

            lock (gate)
            {
                var idViaje = Str(body, "IdViaje")?.Trim();
                var idCoche = Str(body, "IdCoche")?.Trim();
                StoredChecklist c;
                if (idViaje == null || idCoche == null || !checklists.TryGetValue(idViaje + "|" + idCoche, out c))
                    return NotFound("No hay inspección del coche " + idCoche + " para el viaje " + idViaje);

                var idPunto = Int(body, "IdPunto");
                var point = c.Puntos.FirstOrDefault(p => p.IdPunto == idPunto);
                if (point == null)
                    return NotFound("El punto " + Str(body, "IdPunto") + " no está en la inspección");
                if (point.Resultado == null || point.Resultado == 0)
                    return BadRequest("El punto " + point.IdPunto + " no tiene falla para solucionar");

                var solucionado = Int(body, "Solucionado") ?? 1;
                point.Solucionado = solucionado;
                point.SolucionadoPor = Str(body, "IdEmpleado");
                return new Reply(200, PointJson(c, point, point.SolucionadoPor ?? c.IdEmpleado));
            }
        }

        /// <summary>POST novedades: stores the fault report rows of a vehicle.</summary>
        public Reply SaveNews(JsonObject body)
        {
            if (body == null)
                return new Reply(400, new { Status = "1", Descripcion = "Falta el cuerpo JSON de la novedad" });

            lock (gate)
            {
                var bus = FindBusByDominio(Str(body, "Dominio"));
                if (bus == null)
                    return new Reply(400, new { Status = "1", Descripcion = "Dominio " + Str(body, "Dominio") + " desconocido" });
                var trip = FindTripById(Str(body, "Viaje"));
                if (trip == null)
                    return new Reply(400, new { Status = "1", Descripcion = "Viaje " + Str(body, "Viaje") + " inexistente" });
                var usuario = Str(body, "Usuario")?.Trim();
                if (FindUserByLegajo(usuario) == null)
                    return new Reply(400, new { Status = "1", Descripcion = "Usuario " + usuario + " inexistente" });

                var rows = Get(body, "Row") as JsonArray;
                if (rows == null || rows.Count == 0)
                    return new Reply(400, new { Status = "1", Descripcion = "La novedad no tiene renglones" });

                DateTime fecha;
                if (!DateTime.TryParseExact(Str(body, "Fecha")?.Trim(), new[] { "dd/MM/yyyy", "d/M/yyyy" }, Inv, DateTimeStyles.None, out fecha))
                    fecha = DateTime.Today;
                var hora = Str(body, "Hora")?.Trim();
                TimeSpan time;
                if (TimeSpan.TryParse(hora, Inv, out time))
                    hora = time.ToString(@"hh\:mm", Inv);

                var added = new List<StoredNews>();
                var report = ++reports;
                foreach (var node in rows)
                {
                    var row = node as JsonObject;
                    var sector = Str(row, "Sector")?.Trim();
                    var texto = Str(row, "Texto")?.Trim();
                    if (string.IsNullOrEmpty(sector) || string.IsNullOrEmpty(texto))
                        return new Reply(400, new { Status = "1", Descripcion = "Cada renglón necesita sector y texto" });
                    added.Add(new StoredNews
                    {
                        Dominio = NormDominio(bus.Dominio),
                        When = fecha,
                        Hora = hora,
                        Usuario = usuario,
                        Sector = sector,
                        Texto = texto,
                        IdViaje = trip.IdViaje,
                        Report = report,
                        Line = added.Count,
                    });
                }
                news.AddRange(added);
                return new Reply(201, new { Status = "0", Descripcion = added.Count == 1 ? "Novedad registrada" : "Novedades registradas: " + added.Count });
            }
        }

        /// <summary>GET novedades?Dominio=: the vehicle's fault reports, newest first, under "item".</summary>
        public Reply NewsOfBus(string dominio)
        {
            lock (gate)
            {
                if (string.IsNullOrWhiteSpace(dominio))
                    return BadRequest("Falta el parámetro Dominio");
                var bus = FindBusByDominio(dominio);
                if (bus == null)
                    return NotFound("Dominio " + dominio + " desconocido");

                var key = NormDominio(bus.Dominio);
                var items = news
                    .Where(n => n.Dominio == key)
                    .OrderByDescending(n => n.When).ThenByDescending(n => n.Hora, StringComparer.Ordinal)
                    .ThenByDescending(n => n.Report).ThenBy(n => n.Line)
                    .Select(n => new
                    {
                        Fecha = n.When.ToString("dd/MM/yyyy", Inv),
                        Hora = n.Hora,
                        Usuario = n.Usuario,
                        Sector = n.Sector,
                        Texto = n.Texto,
                    })
                    .ToList();
                return new Reply(200, new { item = items });
            }
        }

        // ------------------------------------------------------------------ misc

        /// <summary>GET telefonos_utiles.</summary>
        public Reply Phones()
        {
            lock (gate)
            {
                return new Reply(200, seed.Phones.Select(p => new { Name = p.Name, Number = p.Number }).ToList());
            }
        }

        /// <summary>GET tutorial: {"link"}.</summary>
        public Reply Tutorial()
        {
            if (string.IsNullOrEmpty(seed.TutorialLink))
                return new Reply(404, new { message = "No hay video de ayuda" });
            return new Reply(200, new { link = seed.TutorialLink });
        }

        /// <summary>GET todos/{n}: the test call; echoes the number.</summary>
        public Reply Todo(int n)
        {
            if (n <= 0)
                return new Reply(404, new { message = "No existe la tarea " + n });
            return new Reply(200, new { id = n, title = "Tarea " + n, completed = false });
        }

        // ------------------------------------------------------------------ helpers

        /// <summary>A document number without dots, spaces and leading zeros ("07.654.321" = "7654321").</summary>
        static string NormDoc(string doc)
        {
            if (doc == null)
                return "";
            var digits = new string(doc.Where(ch => !char.IsWhiteSpace(ch) && ch != '.').ToArray());
            return digits.TrimStart('0');
        }

        /// <summary>A licence plate without dashes and spaces, upper case ("AB-123-CD" = "AB123CD").</summary>
        static string NormDominio(string dominio)
        {
            if (dominio == null)
                return "";
            return new string(dominio.Where(ch => ch != '-' && !char.IsWhiteSpace(ch)).ToArray()).ToUpperInvariant();
        }

        /// <summary>A key of a JSON object, matched case-insensitively as Newtonsoft does.</summary>
        static JsonNode Get(JsonObject obj, string key)
        {
            if (obj == null)
                return null;
            JsonNode node;
            if (obj.TryGetPropertyValue(key, out node))
                return node;
            foreach (var pair in obj)
            {
                if (string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase))
                    return pair.Value;
            }
            return null;
        }

        static string Str(JsonObject obj, string key)
        {
            var node = Get(obj, key) as JsonValue;
            if (node == null)
                return null;
            string s;
            if (node.TryGetValue(out s))
                return s;
            return node.ToJsonString();
        }

        static int? Int(JsonObject obj, string key)
        {
            var s = Str(obj, key);
            int value;
            if (s != null && int.TryParse(s.Trim(), NumberStyles.Integer, Inv, out value))
                return value;
            return null;
        }

        sealed class StoredChecklist
        {
            public string IdViaje;
            public string IdCoche;
            public string IdEmpleado;
            public List<StoredPoint> Puntos = new List<StoredPoint>();
        }

        sealed class StoredPoint
        {
            public int IdPunto;
            public int? Resultado;
            public int? Solucionado;
            public string SolucionadoPor;
        }

        sealed class StoredNews
        {
            public string Dominio;
            public DateTime When;
            public string Hora;
            public string Usuario;
            public string Sector;
            public string Texto;
            public string IdViaje;
            public int Report;
            public int Line;
        }
    }
}
