using System;
using System.Threading.Tasks;
using RestSharp;
using Xamarin.Forms;

namespace MimeRel.Data.Api
{
    /// <summary>
    /// The REST client behind ApiHelper. The server root comes from the MIMEREL_API_URL setting,
    /// read at each request, and the endpoints sit under a base path, "/api/" unless a call gives
    /// its own.
    /// </summary>
    public class TelrevioApi
    {
        public delegate void ApiResultListener<T>(T result);

        /// <summary>
        /// connected is true when the server answered with a status, false when it could not be
        /// reached or did not answer in time. response is never null.
        /// </summary>
        public delegate void ApiErrorListener(bool connected, IRestResponse response);

        const string ServerUrlSetting = "MIMEREL_API_URL";
        const string DefaultServerUrl = "http://127.0.0.1:5080";
        const string DefaultBasePath = "/api/";

        /// <summary>
        /// A complete 2xx reply hands its body to resultListener; anything else goes to
        /// errorListener. Both are called on the UI thread.
        /// </summary>
        public void Execute(IRestRequest request, ApiResultListener<string> resultListener, ApiErrorListener errorListener)
        {
            Deliver(ExecuteTask(request), resultListener, errorListener);
        }

        async void Deliver(Task<IRestResponse> task, ApiResultListener<string> resultListener, ApiErrorListener errorListener)
        {
            IRestResponse response = await task.ConfigureAwait(false);
            Device.BeginInvokeOnMainThread(() =>
            {
                if (response.IsSuccessful)
                {
                    resultListener.Invoke(response.Content);
                }
                else
                {
                    bool connected = response.ResponseStatus == ResponseStatus.Completed && response.StatusCode != 0;
                    errorListener.Invoke(connected, response);
                }
            });
        }

        /// <summary>
        /// Sends the request to the server root + (basePath or "/api/") + its resource. The task
        /// never faults: a request that fails to run ends with a response whose ResponseStatus
        /// is Error and whose StatusCode is 0.
        /// </summary>
        public async Task<IRestResponse> ExecuteTask(IRestRequest request, string basePath = null)
        {
            try
            {
                var client = new RestClient(ServerUrl().TrimEnd('/') + (basePath ?? DefaultBasePath));
                return await client.ExecuteAsync(request).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                return new RestResponse
                {
                    Request = request,
                    ResponseStatus = ResponseStatus.Error,
                    ErrorMessage = e.Message,
                    ErrorException = e
                };
            }
        }

        static string ServerUrl()
        {
            var url = Environment.GetEnvironmentVariable(ServerUrlSetting);
            return string.IsNullOrWhiteSpace(url) ? DefaultServerUrl : url.Trim();
        }
    }
}
