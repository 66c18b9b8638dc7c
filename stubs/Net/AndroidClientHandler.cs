// Stands in for Xamarin.Android's platform HTTP handler (Xamarin.Android.Net.AndroidClientHandler),
// the device's network. With the environment variable RENNOTO_NET set (e.g. http://127.0.0.1:5081)
// each request goes to that address instead, path and query kept, with its original host in the
// Host header; unset, requests go where the code names them.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Android.Net
{
    public class AndroidClientHandler : HttpClientHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var net = Environment.GetEnvironmentVariable("RENNOTO_NET");
            if (!string.IsNullOrEmpty(net) && request.RequestUri != null && request.RequestUri.IsAbsoluteUri)
            {
                var to = new Uri(net);
                request.Headers.Host = request.RequestUri.Authority;
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = to.Scheme, Host = to.Host, Port = to.Port }.Uri;
            }
            return base.SendAsync(request, cancellationToken);
        }
    }
}
