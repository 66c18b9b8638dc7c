using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using RennoTo.Helpers;

namespace RennoTo.Services
{
    /// <summary>
    /// The app's plain HTTP calls, all through HelperClass.MyHttpHandler. Each returns the reply
    /// text, or null when the call fails or times out.
    /// </summary>
    public class DownloadString
    {
        private const string BackendUrl = "https://app.parceltracker.example";

        /// <summary>
        /// Posts json to the backend operation op ("search", "couries", "upd", "adl", …).
        /// </summary>
        public Task<string> ClientDownloadWeb(string json, string op, int timeoutMs, string baseUrl = null)
        {
            return Send(HttpMethod.Post, (baseUrl ?? BackendUrl).TrimEnd('/') + "/" + op, json, timeoutMs);
        }

        public async Task<string> DownloadData(string url, string encoding, double timeoutMs, bool noCache)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            if (noCache)
                request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue { NoCache = true };
            var bytes = await Send(request, timeoutMs, r => r.Content.ReadAsByteArrayAsync());
            return bytes == null ? null : Encoding.GetEncoding(encoding).GetString(bytes);
        }

        /// <summary>
        /// Mercado Livre's token call: a form post with the parameters already in the url.
        /// </summary>
        public Task<string> DownloadStringML(string url)
        {
            return Send(HttpMethod.Post, url, null, 20000);
        }

        public Task<string> DownloadStringPostJson(string url, string json, double timeoutMs)
        {
            return Send(HttpMethod.Post, url, json, timeoutMs);
        }

        private Task<string> Send(HttpMethod method, string url, string json, double timeoutMs)
        {
            var request = new HttpRequestMessage(method, url);
            request.Content = json == null ? null : new StringContent(json, Encoding.UTF8, "application/json");
            return Send(request, timeoutMs, r => r.Content.ReadAsStringAsync());
        }

        /// <summary>
        /// The one way the app's services send a request: through HelperClass.MyHttpHandler, read
        /// with read on success. A 404 gives notFound, any other failure or a timeout null.
        /// </summary>
        internal static async Task<T> Send<T>(HttpRequestMessage request, double timeoutMs, Func<HttpResponseMessage, Task<T>> read, T notFound = null) where T : class
        {
            try
            {
                using (var client = new HttpClient(HelperClass.MyHttpHandler, false) { Timeout = TimeSpan.FromMilliseconds(timeoutMs) })
                using (var response = await client.SendAsync(request, HelperClass.cancelAll.Token))
                {
                    if (response.IsSuccessStatusCode)
                        return await read(response);
                    HelperClass.Log("DownloadString " + request.Method + " " + request.RequestUri + ": " + (int)response.StatusCode);
                    return response.StatusCode == HttpStatusCode.NotFound ? notFound : null;
                }
            }
            catch (Exception ex)
            {
                HelperClass.Log("DownloadString " + request.Method + " " + request.RequestUri + ": " + ex.Message);
            }
            return null;
        }
    }
}
