// Stand-in for the app's REST backend: the routes the app calls (methods, paths and query
// parameters as ApiHelper sends them) mapped onto the Store's operations.
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace MimeRel.Server
{
    static class Endpoints
    {
        /// <summary>Keys written exactly as given (no camel-casing), non-ASCII letters unescaped.</summary>
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            DictionaryKeyPolicy = null,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver(),
        };

        public static void Map(IEndpointRouteBuilder app, Store store, string basePath)
        {
            var d = "/" + basePath.Trim('/') + "/";

            // Default base path.
            app.MapGet(d + "boleto", (HttpRequest r) => Send(store.ValidateTicket(Q(r, "tipo"), Q(r, "idviaje"), Q(r, "serie"), Q(r, "boleto"), Q(r, "documento"))));
            app.MapGet(d + "hoja_ruta_cnrt", (HttpRequest r) => Send(store.Cnrt(Q(r, "idviaje"))));
            app.MapGet(d + "ordenViajeArchivo", (HttpRequest r) => Send(store.OvOrder(Q(r, "idOrdenViaje"))));
            app.MapGet(d + "viaje", (HttpRequest r) => Send(store.Stops(Q(r, "idviaje"))));
            app.MapGet(d + "hoja_ruta", (HttpRequest r) => Send(store.RouteSheet(Q(r, "idviaje"))));
            app.MapGet(d + "catering", (HttpRequest r) => Send(store.Catering(Q(r, "idviaje"))));
            app.MapGet(d + "telefonos_utiles", () => Send(store.Phones()));
            app.MapGet(d + "pasajeros_paradas", (HttpRequest r) => Send(store.StopPassengers(Q(r, "idviaje"), Q(r, "idparada"))));
            app.MapGet(d + "tutorial", () => Send(store.Tutorial()));
            app.MapPost(d + "equipajes_index", async (HttpRequest r) => Send(store.AddLuggage(await Body(r))));
            app.MapGet(d + "equipajes_search", (HttpRequest r) => Send(store.SearchLuggage(Q(r, "NroSerie"), Q(r, "IdBoleto"))));
            app.MapPost(d + "usuario", async (HttpRequest r) => Send(store.Usuario(await Body(r))));
            app.MapPost(d + "novedades", async (HttpRequest r) => Send(store.SaveNews(await Body(r))));
            app.MapGet(d + "novedades", (HttpRequest r) => Send(store.NewsOfBus(Q(r, "Dominio"))));
            app.MapGet(d + "todos/{n:int}", (int n) => Send(store.Todo(n)));

            // Paths of their own.
            app.MapGet("/yag/viajes/tripulacion/search", (HttpRequest r) => Send(store.TripsOfEmployee(Q(r, "IdEmpleado"))));
            app.MapGet("/yag/viajes/search", (HttpRequest r) => Send(store.BusesOfTrip(Q(r, "IdViaje"))));
            app.MapGet("/yag/viajes/inspecciones/search", (HttpRequest r) => Send(store.FindChecklist(Q(r, "IdViaje"), Q(r, "Dominio"))));
            app.MapGet("/yag/inspecciones/search", () => Send(store.ChecklistTemplate()));
            app.MapPost("/yag/viajes/inspecciones", async (HttpRequest r) => Send(store.SaveChecklist(await Body(r))));
            app.MapPut("/yag/viajes/inspecciones", async (HttpRequest r) => Send(store.FixChecklistPoint(await Body(r))));
            app.MapGet("/yag/conductores/search", (HttpRequest r) => Send(store.SearchDriver(Q(r, "DNI"))));

            // Static pictures (e.g. the one a push notification links to).
            app.MapGet("/imagenes/{name}", (string name) => Picture(name));
        }

        /// <summary>A picture shipped with the server (imagenes/*.png, embedded); 404 when there is none.</summary>
        static IResult Picture(string name)
        {
            var stream = typeof(Endpoints).Assembly.GetManifestResourceStream("MimeRel.Server.imagenes." + name);
            return stream == null ? Results.NotFound() : Results.Stream(stream, "image/png");
        }

        /// <summary>A query parameter (names match case-insensitively); null when absent.</summary>
        static string Q(HttpRequest r, string name)
        {
            var values = r.Query[name];
            return values.Count > 0 ? values[0] : null;
        }

        /// <summary>The request body as a JSON object; null when empty or not an object.</summary>
        static async Task<JsonObject> Body(HttpRequest r)
        {
            using (var reader = new StreamReader(r.Body))
            {
                var text = await reader.ReadToEndAsync();
                if (string.IsNullOrWhiteSpace(text))
                    return null;
                try
                {
                    return JsonNode.Parse(text) as JsonObject;
                }
                catch (JsonException)
                {
                    return null;
                }
            }
        }

        static IResult Send(Reply reply)
        {
            if (reply.Body == null)
                return Results.StatusCode(reply.Status);
            return Results.Json(reply.Body, Json, "application/json; charset=utf-8", reply.Status);
        }
    }
}
