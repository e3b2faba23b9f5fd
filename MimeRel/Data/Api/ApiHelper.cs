/*
 * Wraps the app's REST calls: each public method builds a RestSharp request, hands it to one
 * shared TelrevioApi client, and reports the outcome through caller-supplied listener delegates
 * rather than return values. Some methods use api.Execute with separate success and failure
 * callbacks, deserialize the body with Newtonsoft.Json, and turn chosen failure statuses (404,
 * 400) into empty or negative results. Others await api.ExecuteTask and queue the outcome to the
 * UI thread with Device.BeginInvokeOnMainThread before calling a listener. Several calls read the
 * current trip id from App.Database.TravelNumber, and DownloadImage bypasses the client to write
 * files under local application data.
 */
using System;
using System.IO;
using System.Collections.Generic;
using RestSharp;
using System.Net;
using MimeRel.Data.Model;
using Newtonsoft.Json;
using MimeRel.Utils;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Linq;
using MimeRel.Localization;
using System.Threading.Tasks;

namespace MimeRel.Data.Api
{
    /// <summary>
    /// Holds no state besides the client, so the one Instance can serve every caller; apart from
    /// the PUT on a checklist point, which returns its result or null, every method reports only
    /// through listeners.
    /// </summary>
    public class ApiHelper
    {
        #region Singleton

        /// <summary>
        /// A single shared instance. All calls go through one TelrevioApi client.
        /// </summary>
        public static ApiHelper Instance { get; } = new ApiHelper();

        #endregion

        /// <summary>
        /// Every call except DownloadImage goes through this client; requests here name only a
        /// resource, plus a path prefix in some ExecuteTask calls.
        /// </summary>
        private readonly TelrevioApi api;

        /// <summary>
        /// The constructor is public, so code can still create extra instances, each with its own
        /// client, beside Instance.
        /// </summary>
        public ApiHelper()
        {
            api = new TelrevioApi();
        }

        public void getTest(int number, TelrevioApi.ApiResultListener<string> successHandler, TelrevioApi.ApiErrorListener errorHandler)
        {
            var request = new RestRequest("todos/" + number, Method.GET);
            api.Execute(request, successHandler, errorHandler);
        }

        /// <summary>
        /// errorListener is used only once a request has gone out; a malformed code is answered
        /// synchronously through resultListener instead.
        /// </summary>
        public void ValidateQR(QrCode qrCode, TelrevioApi.ApiResultListener<QrCodeValidationTO> resultListener, ErrorListener errorListener)
        {
            // NroBoleto must have exactly two hyphen-separated parts: "A-123" gives serie "A" and
            // boleto "123" and is sent to the server, while "123" (one part) or "A-1-2" (three
            // parts) skips the request and yields status false with an empty message.
            var boleto = qrCode.NroBoleto.Split('-');
            if (boleto.Length == 2)
            {
                ValidateBoleto(boleto[0], boleto[1], resultListener, errorListener);
            }
            else
            {
                var error = new QrCodeValidationTO()
                {
                    status = false,
                    message = string.Empty,
                };
                resultListener.Invoke(error);
            }
        }

        /// <summary>
        /// Sends the two ticket parts with the current trip id and tipo 0; ValidateDNI asks the
        /// same boleto resource with tipo 1 and a different parameter set.
        /// </summary>
        private void ValidateBoleto(string serie, string boleto, TelrevioApi.ApiResultListener<QrCodeValidationTO> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("boleto", Method.GET);

            request.AddParameter("serie", serie);
            request.AddParameter("boleto", boleto);
            request.AddParameter("idviaje", App.Database.TravelNumber);
            request.AddParameter("tipo", 0);

            // Both a success body and the body of an HTTP error are parsed as QrCodeValidationTO,
            // so a rejected ticket still reaches resultListener carrying the server's status and
            // message; only connected == false reaches errorListener.
            api.Execute(request, result =>
            {
                QrCodeValidationTO toreturn = JsonConvert.DeserializeObject<QrCodeValidationTO>(result);
                resultListener.Invoke(toreturn);
            }, (connected, response) =>
            {
                if (connected)
                {
                    QrCodeValidationTO toreturn = JsonConvert.DeserializeObject<QrCodeValidationTO>(response.Content);
                    resultListener.Invoke(toreturn);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Sends every field of code plus idtipo_documento 1 and tipo 1 for the current trip; on a
        /// positive answer it also writes ticket and seat data into the passed code, so the caller
        /// reads them from the same object it supplied.
        /// </summary>
        public void ValidateDNI(DNICode code, TelrevioApi.ApiResultListener<QrCodeValidationTO> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("boleto", Method.GET);

            request.AddParameter("documento", code.dni);
            request.AddParameter("nombre", code.name);
            request.AddParameter("apellido", code.lastName);
            request.AddParameter("sexo", code.gender);
            request.AddParameter("ejemplar", code.copy);
            request.AddParameter("fecha_nacimiento", code.birthDate);
            request.AddParameter("idtipo_documento", 1);
            request.AddParameter("nacionalidad", code.nationality);
            request.AddParameter("tipo", 1);
            request.AddParameter("idviaje", App.Database.TravelNumber);

            api.Execute(request, result =>
            {
                QrCodeValidationTO toreturn = JsonConvert.DeserializeObject<QrCodeValidationTO>(result);
                // The null check guards the status read when the body deserializes to nothing;
                // resultListener still receives that null.
                if (toreturn != null && toreturn.status)
                {
                    // Takes the first locally stored GetHojaRuta entry whose Documento equals the
                    // DNI; with no match, code keeps whatever serie, boleto and butaca it already
                    // had.
                    var hojaDeRuta = App.Database.GetHojaRuta().FirstOrDefault(item => item.Documento != null && item.Documento == code.dni);
                    if (hojaDeRuta != null)
                    {
                        code.serie = hojaDeRuta.Serie;
                        code.boleto = hojaDeRuta.Boleto;
                        // The numeric seat id is stored on code as text.
                        code.butaca = hojaDeRuta.IdButacaNum.ToString();
                    }
                }
                resultListener.Invoke(toreturn);
            }, (connected, response) =>
            {
                if (connected)
                {
                    QrCodeValidationTO toreturn = JsonConvert.DeserializeObject<QrCodeValidationTO>(response.Content);
                    resultListener.Invoke(toreturn);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Success-body parse failures are swallowed, so malformed JSON and a literal null body
        /// both end in errorListener instead of throwing. A 404 counts as an answer: its message
        /// goes into an otherwise empty CNRTCode's ErrorMessage and through resultListener, so
        /// callers must check ErrorMessage before using the code.
        /// </summary>
        public void GetCNRTInfo(TelrevioApi.ApiResultListener<CNRTCode> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("hoja_ruta_cnrt", Method.GET);
            request.AddParameter("idviaje", App.Database.TravelNumber);

            api.Execute(request, result =>
            {
                CNRTCode code = null;
                try
                {
                    // NullValueHandling.Ignore skips JSON nulls while deserializing, so such
                    // members keep their default values instead of being set to null.
                    code = JsonConvert.DeserializeObject<CNRTCode>(result, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                }
                catch (Exception)
                {
                    // ignored
                }

                if (code != null)
                {
                    resultListener.Invoke(code);
                }
                else
                {
                    errorListener.Invoke();
                }
            }, (connected, response) =>
            {
                // Here connected is not consulted; only the status code chooses between a result
                // and errorListener.
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // Reads the message property of the 404 body as the error text.
                    JObject json = JObject.Parse(response.Content);
                    var error = new CNRTCode()
                    {
                        ErrorMessage = json.GetValue("message").ToString()
                    };
                    resultListener.Invoke(error);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Strips every "OV" from the number before sending, so "OV1234" becomes idOrdenViaje 1234.
        /// A 404 delivers null through resultListener, so callers must treat a null result as not
        /// found, apart from errorListener for other failures.
        /// </summary>
        public void GetOVTravel(string travelNumber, TelrevioApi.ApiResultListener<OVTravel> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("ordenViajeArchivo", Method.GET);
            request.AddParameter("idOrdenViaje", travelNumber.Replace("OV", ""));

            api.Execute(request, result =>
            {
                OVTravel travel = null;
                try
                {
                    // The success body is an envelope whose Item property holds the travel;
                    // without Item, o["Item"] is null, the ToString call throws, and the catch
                    // turns that into errorListener.
                    JObject o = JObject.Parse(result);
                    travel = JsonConvert.DeserializeObject<OVTravel>(o["Item"].ToString(), new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
                }
                catch (Exception)
                {
                    // ignored
                }

                if (travel != null)
                {
                    resultListener.Invoke(travel);
                }
                else
                {
                    errorListener.Invoke();
                }
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    resultListener.Invoke(null);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }
        
        /// <summary>
        /// Fetches a trip's stops in the order the server returns them and derives running values
        /// per stop before delivering the array.
        /// </summary>
        public void GetTravel(string travelNumber, TelrevioApi.ApiResultListener<TravelStep[]> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("viaje", Method.GET);
            request.AddParameter("idviaje", travelNumber);

            api.Execute(request, result =>
            {
                TravelStep[] travel = JsonConvert.DeserializeObject<TravelStep[]>(result, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                // Running occupancy: with stops boarding/descending (10,0), (5,3), (0,12),
                // TotalPassengers becomes 10, 12, 0 and Order 0, 1, 2. The total depends on array
                // order and is not clamped, so more descents than boardings give a negative count.
                var passengerCount = 0;
                var order = 0;
                foreach (TravelStep step in travel)
                {
                    passengerCount += step.BoardingPassengers;
                    passengerCount -= step.DescendPassengers;
                    step.TotalPassengers = passengerCount;
                    // Each step carries the trip number it was requested with.
                    step.TravelNumber = travelNumber;
                    step.Order = order;
                    order++;
                }

                resultListener.Invoke(travel);
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    // An unknown trip gives zero stops rather than an error.
                    resultListener.Invoke(new TravelStep[0]);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Returns the current trip's entries as deserialized; 404 means none and yields an empty
        /// array, any other failure goes to errorListener. SearchLuggage builds on this call.
        /// </summary>
        public void GetHojaDeRuta(TelrevioApi.ApiResultListener<ItemHojaRuta[]> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("hoja_ruta", Method.GET);
            request.AddParameter("idviaje", App.Database.TravelNumber);

            api.Execute(request, result =>
            {
                ItemHojaRuta[] items = JsonConvert.DeserializeObject<ItemHojaRuta[]>(result, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                resultListener.Invoke(items);
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    resultListener.Invoke(new ItemHojaRuta[0]);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Same pattern as GetHojaDeRuta for the current trip: 404 becomes an empty array, other
        /// failures errorListener.
        /// </summary>
        public void GetCatering(TelrevioApi.ApiResultListener<CateringInfo[]> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("catering", Method.GET);
            request.AddParameter("idviaje", App.Database.TravelNumber);

            api.Execute(request, result =>
            {
                CateringInfo[] items = JsonConvert.DeserializeObject<CateringInfo[]>(result, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                resultListener.Invoke(items);
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    resultListener.Invoke(new CateringInfo[0]);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Sends no trip id, unlike the other list calls; 404 becomes an empty array.
        /// </summary>
        public void GetPhones(TelrevioApi.ApiResultListener<UsefulPhone[]> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("telefonos_utiles", Method.GET);

            api.Execute(request, result =>
            {
                UsefulPhone[] phones = JsonConvert.DeserializeObject<UsefulPhone[]>(result, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                resultListener.Invoke(phones);
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    resultListener.Invoke(new UsefulPhone[0]);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Needs both the stop id and the current trip id; an unknown stop yields an empty array.
        /// </summary>
        public void GetTravelStepPassengers(int stepId, TelrevioApi.ApiResultListener<PassengerInfo[]> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("pasajeros_paradas", Method.GET);
            request.AddParameter("idparada", stepId);
            request.AddParameter("idviaje", App.Database.TravelNumber);

            api.Execute(request, result =>
            {
                PassengerInfo[] items = JsonConvert.DeserializeObject<PassengerInfo[]>(result, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                resultListener.Invoke(items);
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    resultListener.Invoke(new PassengerInfo[0]);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Reads the link property of the returned JSON object as the URL string; every failure,
        /// 404 included, goes to errorListener, unlike the list calls.
        /// </summary>
        public void GetYoutubeHelpUrl(TelrevioApi.ApiResultListener<string> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("tutorial", Method.GET);

            api.Execute(request, result =>
            {
                JObject o = JObject.Parse(result);
                var url = o.GetValue("link").ToString();
                resultListener.Invoke(url);
            }, (connected, response) =>
            {
                errorListener.Invoke();
            });
        }

        /// <summary>
        /// Carries no details, so callers learn only that a call failed, not why.
        /// </summary>
        public delegate void ErrorListener();

        /// <summary>
        /// Posts the luggage as JSON. A 400 answers false through resultListener, and every other
        /// failure goes to errorListener.
        /// </summary>
        public void AddLuggage(SaveLuggageTO luggageTO, TelrevioApi.ApiResultListener<bool> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("equipajes_index", Method.POST);

            request.RequestFormat = DataFormat.Json;
            // Set before AddBody, which serializes the object with the serializer assigned at that
            // moment.
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            request.AddBody(luggageTO);

            api.Execute(request, result =>
            {
                SaveLuggageResultTO saveResult = JsonConvert.DeserializeObject<SaveLuggageResultTO>(result, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                // Only an estado of exactly "rechazado" means not saved: {"estado":"rechazado"}
                // gives false, while {} or any other estado gives true.
                resultListener.Invoke(saveResult.estado == null || saveResult.estado != "rechazado");
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    resultListener.Invoke(false);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Looks up luggage by the two ticket parts passed separately, as ValidateBoleto takes
        /// them; no trip id is sent, and 404 yields an empty array.
        /// </summary>
        public void GetLuggageOfTicket(string serie, string boleto, TelrevioApi.ApiResultListener<Luggage[]> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("equipajes_search", Method.GET);
            request.AddParameter("NroSerie", serie);
            request.AddParameter("IdBoleto", boleto);

            api.Execute(request, result =>
            {
                Luggage[] luggages = JsonConvert.DeserializeObject<Luggage[]>(result, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });

                resultListener.Invoke(luggages);
            }, (connected, response) =>
            {
                if (response.StatusCode == HttpStatusCode.NotFound)
                {
                    resultListener.Invoke(new Luggage[0]);
                }
                else
                {
                    errorListener.Invoke();
                }
            });
        }

        /// <summary>
        /// Makes no luggage request of its own: it fetches all GetHojaDeRuta entries and returns
        /// the first one holding a ticket whose ticket value equals code. No match, including a 404
        /// that produced an empty array, delivers null; errors pass straight to errorListener.
        /// </summary>
        public void SearchLuggage(string code, TelrevioApi.ApiResultListener<ItemHojaRuta> listener, ErrorListener errorListener)
        {
            GetHojaDeRuta(items =>
            {
                var itemFound = items.FirstOrDefault(it =>
                    it.Tickets != null && it.Tickets.FirstOrDefault(ticket => ticket.ticket == code) != null);
                listener.Invoke(itemFound);
            }, errorListener);
        }

        /// <summary>
        /// Uses a WebClient instead of the shared client and stores the bytes as images/{name}{ext}
        /// under local application data, replacing any existing file. The listener receives only
        /// the file name, not the full path.
        /// </summary>
        public void DownloadImage(string url, string name, TelrevioApi.ApiResultListener<string> listener,
            ErrorListener errorListener)
        {
            var client = new WebClient();
            client.DownloadDataCompleted += (s, e) =>
            {
                // Disposed first because the handler is the client's last use; the downloaded
                // bytes are already held in e.
                client.Dispose();
                // A failed or cancelled download leaves any existing file untouched and reports
                // errorListener.
                if (e.Error == null && !e.Cancelled)
                {
                    // save file
                    byte[] bytes = e.Result;
                    var directoryPath =
                        System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "images");
                    // The images folder is created on first use.
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    // With no extension found, the file falls back to .png, so name "bus1" is
                    // saved as bus1.png.
                    var ext = Utils.Utils.GetFileExtensionFromUrl(url);
                    if (string.IsNullOrEmpty(ext))
                    {
                        ext = ".png";
                    }

                    var filePath = System.IO.Path.Combine(directoryPath, name + ext);
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    File.WriteAllBytes(filePath, bytes);
                    listener.Invoke(name + ext);
                }
                else
                {
                    errorListener.Invoke();
                }
            };
            // Starts the download and returns at once; results come only through the handler
            // above.
            client.DownloadDataAsync(new Uri(url));
        }

        /// <summary>
        /// Posts the user as JSON. Only a 200 whose body yields a TimeItem with a non-null Item
        /// reaches resultListener; a null response, any other status or an empty Item goes to
        /// errorListener, which may itself be null.
        /// </summary>
        public async Task Login(User user, TelrevioApi.ApiResultListener<TimeItem<User>> resultListener,
            ErrorListener errorListener)
        {
            var request = new RestRequest("usuario", Method.POST);
            request.RequestFormat = DataFormat.Json;
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            request.AddBody(user);

            // Inside the continuation t has already completed, so awaiting it only yields the
            // response without suspending; the switch to the UI thread is made by
            // BeginInvokeOnMainThread, not by the await.
            await api.ExecuteTask(request).ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                // Queues the outcome on the UI thread and does not wait for it, so the
                // continuation ends before any listener runs.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // IsSuccessful accepts any 2xx, so the extra check narrows success to exactly
                    // 200.
                    if (response == null || !response.IsSuccessful ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<TimeItem<User>>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        if (result != null && result.Item != null)
                        {
                            resultListener.Invoke(result);
                        }
                        else
                        {
                            errorListener?.Invoke();
                        }
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Same main-thread flow as Login, searching by employee id. The list is passed on without
        /// a null check, so an empty body reaches resultListener as null.
        /// </summary>
        public async Task SearchTravels(string legajo,
            TelrevioApi.ApiResultListener<List<Travel>> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("search", Method.GET);
            request.AddParameter("IdEmpleado", legajo);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            // SearchUnitTravel, HasCheklistUnitTravel, GetCheklist and GetUserSupport also request
            // search; only this second ExecuteTask argument and the parameters tell them apart.
            await api.ExecuteTask(request, "/yag/viajes/tripulacion/").ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<List<Travel>>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Searches by trip id with the same 200-only flow; the list may be null on an empty body.
        /// </summary>
        public async Task SearchUnitTravel(string Idviaje,
            TelrevioApi.ApiResultListener<List<BusTravel>> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("search", Method.GET);
            request.AddParameter("IdViaje", Idviaje);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            await api.ExecuteTask(request, "/yag/viajes/").ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<List<BusTravel>>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Sends both trip id and Dominio and deserializes a single CheckList, which resultListener
        /// may receive as null on an empty body.
        /// </summary>
        public async Task HasCheklistUnitTravel(string Idviaje, string dominio,
            TelrevioApi.ApiResultListener<CheckList> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("search", Method.GET);
            request.AddParameter("IdViaje", Idviaje);
            request.AddParameter("Dominio", dominio);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            await api.ExecuteTask(request, "/yag/viajes/inspecciones/").ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<CheckList>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Sends no parameters and delivers the list of checklist points; any non-200 goes to
        /// errorListener.
        /// </summary>
        public async Task GetCheklist(TelrevioApi.ApiResultListener<List<CheckListPoint>> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("search", Method.GET);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            await api.ExecuteTask(request, "/yag/inspecciones/").ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<List<CheckListPoint>>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Posts the check list as JSON; unlike the searches, 201 Created counts as success as well
        /// as 200.
        /// </summary>
        public async Task SetCheklist(CheckList checkList, TelrevioApi.ApiResultListener<CheckList> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("inspecciones", Method.POST);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;
            request.RequestFormat = DataFormat.Json;
            request.AddBody(checkList);

            await api.ExecuteTask(request, "/yag/viajes/").ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created))
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<CheckList>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Returns its result instead of using listeners: null means the request failed. Only 200
        /// counts, so a 201 also returns null.
        /// </summary>
        public async Task<CheckListPoint> FixCheklistPoint(CheckListPoint checkListPoint)
        {
            var request = new RestRequest("inspecciones", Method.PUT);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;
            request.RequestFormat = DataFormat.Json;
            request.AddBody(checkListPoint);

            // ConfigureAwait(true) resumes in the caller's captured context, so code after the
            // await can touch the UI when called from the UI thread, with no
            // BeginInvokeOnMainThread here.
            IRestResponse response = await api.ExecuteTask(request, "/yag/viajes/").ConfigureAwait(true);
            if (response == null || !response.IsSuccessful ||
                response.StatusCode != HttpStatusCode.OK)
            {
                return null;
            }
            else
            {
                return JsonConvert.DeserializeObject<CheckListPoint>(response.Content,
                    new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });
            }
        }

        /// <summary>
        /// Posts the news as JSON and accepts 200 or 201; the server's Descripcion is then replaced
        /// with a localized text picked by row count.
        /// </summary>
        public async Task SendNews(News news, TelrevioApi.ApiResultListener<StatusSaveNews> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("novedades", Method.POST);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;
            request.RequestFormat = DataFormat.Json;
            request.AddBody(news);

            await api.ExecuteTask(request).ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        (response.StatusCode != HttpStatusCode.OK && response.StatusCode != HttpStatusCode.Created))
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<StatusSaveNews>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        // Three rows select AppResources.NewsSendeds; one or zero rows select
                        // NewSended.
                        if (news.Row.Count > 1)
                        {
                            result.Descripcion = AppResources.NewsSendeds;
                        }
                        else
                        {
                            result.Descripcion = AppResources.NewSended;
                        }
            
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Fetches news for a Dominio through the single-argument ExecuteTask, as Login and
        /// SendNews do; 200 only.
        /// </summary>
        public async Task GetOldNews(string dominio, TelrevioApi.ApiResultListener<NewsBus> resultListener,
            ErrorListener errorListener)
        {
            var request = new RestRequest("novedades", Method.GET);
            request.AddParameter("Dominio", dominio);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            await api.ExecuteTask(request).ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        (response.StatusCode != HttpStatusCode.OK))
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<NewsBus>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }

        /// <summary>
        /// Searches by DNI with the 200-only flow; any failure reaches errorListener without
        /// details.
        /// </summary>
        public async Task GetUserSupport(string dni, TelrevioApi.ApiResultListener<List<UserSupport>> resultListener, ErrorListener errorListener)
        {
            var request = new RestRequest("search", Method.GET);
            request.AddParameter("DNI", dni);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            await api.ExecuteTask(request, "/yag/conductores/").ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        errorListener?.Invoke();
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<List<UserSupport>>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }
        
        /// <summary>
        /// Differs from GetUserSupport only on failure: the failure body is deserialized as
        /// UserSupportError and passed to resultListenerError, so the caller can show the server's
        /// explanation instead of a bare error.
        /// </summary>
        public async Task GetUserSupportWithError(string dni, TelrevioApi.ApiResultListener<List<UserSupport>> resultListener, TelrevioApi.ApiResultListener<UserSupportError> resultListenerError)
        {
            var request = new RestRequest("search", Method.GET);
            request.AddParameter("DNI", dni);
            request.JsonSerializer = NewtonsoftJsonSerializer.Default;

            await api.ExecuteTask(request, "/yag/conductores/").ContinueWith(async t =>
            {
                // run in another Thread
                IRestResponse response = await t.ConfigureAwait(true);
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (response == null || !response.IsSuccessful ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        var result = JsonConvert.DeserializeObject<UserSupportError>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListenerError.Invoke(result);
                    }
                    else
                    {
                        var result = JsonConvert.DeserializeObject<List<UserSupport>>(response.Content,
                            new JsonSerializerSettings
                            {
                                NullValueHandling = NullValueHandling.Ignore
                            });
                        resultListener.Invoke(result);
                    }
                });
                return;
            });
        }
    }
}
