// Stands in for Xamarin.Essentials' WebAuthenticator: instead of a browser it follows the sign-in
// page's redirects through the device's network (AndroidClientHandler) until one reaches the
// callback URL, whose query and fragment make the result. A chain that never gets there is a
// cancelled sign-in.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Signs in through plain HTTP requests: AuthenticateAsync follows at most 20 Location
    /// redirects from Url and turns the first URL whose scheme matches the callback's into a
    /// WebAuthenticatorResult.
    /// </summary>
    public class WebAuthenticatorOptions
    {
        public Uri Url { get; set; }

        public Uri CallbackUrl { get; set; }

        public bool PrefersEphemeralWebBrowserSession { get; set; }
    }

    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(Uri uri)
        {
            foreach (var part in (uri.Query.TrimStart('?') + "&" + uri.Fragment.TrimStart('#')).Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = part.Split('=', 2);
                Properties[WebUtility.UrlDecode(pair[0])] = pair.Length > 1 ? WebUtility.UrlDecode(pair[1]) : string.Empty;
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string IdToken => Properties.TryGetValue("id_token", out var value) ? value : null;
    }

    public static class WebAuthenticator
    {
        public static async Task<WebAuthenticatorResult> AuthenticateAsync(WebAuthenticatorOptions webAuthenticatorOptions)
        {
            using (var client = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler { AllowAutoRedirect = false }))
            {
                var uri = webAuthenticatorOptions.Url;
                for (int hop = 0; hop < 20; hop++)
                {
                    if (uri.Scheme == webAuthenticatorOptions.CallbackUrl.Scheme)
                    {
                        return new WebAuthenticatorResult(uri);
                    }
                    using (var response = await client.GetAsync(uri))
                    {
                        if (response.Headers.Location == null)
                        {
                            break;
                        }
                        uri = new Uri(uri, response.Headers.Location);
                    }
                }
            }
            throw new TaskCanceledException("The sign-in did not reach " + webAuthenticatorOptions.CallbackUrl);
        }
    }
}
