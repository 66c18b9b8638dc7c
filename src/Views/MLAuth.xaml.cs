/*
 * Runs an OAuth authorization-code login inside a WebView page. The constructor hooks both
 * navigation handlers and loads the authorization page. When the WebView tries to open the
 * redirect address, Web_Navigating cancels that load, takes the code from its query string, posts
 * it to the token endpoint and stores the returned tokens in AppSettings. The logged flag is set
 * only after a token arrives, and OnNavigated reads it to decide whether a failed load should
 * still hide the page's loading state.
 */
using RennoTo.Helpers;
using RennoTo.Models;
using RennoTo.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace RennoTo.Views
{
    public sealed partial class MLAuthPage : BasePage
    {
        /// <summary>
        /// Becomes true only once an access token has been stored, and nothing here sets it back to
        /// false.
        /// </summary>
        private bool logged;

        /// <summary>
        /// Any navigation whose URL starts with this prefix (compared case-insensitively) is
        /// treated as the redirect carrying the code, not as a page to show.
        /// </summary>
        private const string redirectUrl = "https://www.parcel-app.example/auth";

        private const string startPage = "https://auth.mercadolivre.com.br/authorization?response_type=code&client_id=YOUR_CLIENT_ID";

        /// <summary>
        /// Web_Navigating replaces the placeholder with the escaped code; the appended redirect URI
        /// matches the prefix the redirect is detected by.
        /// </summary>
        private readonly string getTokenUrl = "https://api.mercadolibre.com/oauth/token?grant_type=authorization_code&client_id=YOUR_CLIENT_ID&client_secret=YOUR_CLIENT_SECRET&code=$SERVER_GENERATED_AUTHORIZATION_CODE&redirect_uri=" + redirectUrl;

        private async void Web_Navigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith(redirectUrl, StringComparison.OrdinalIgnoreCase))
            {
                // Cancelling stops the WebView from loading the redirect address itself, since
                // only its query string is needed.
                e.Cancel = true;
                e.Cancel = true;
                await HelperClass.Sleep(1500);
                HelperClass.Log("ML redirect: " + e.Url);
                // The code is the redirect's "code" query parameter; a redirect without one (an
                // error) gives no code.
                var code = System.Web.HttpUtility.ParseQueryString(new Uri(e.Url).Query)["code"];
                if (!string.IsNullOrEmpty(code))
                {
                    HelperClass.Log("ML code: " + e.Url + " -> " + code);
                    // Escaping keeps characters such as '&' or '=' in the code from breaking the
                    // query; for example "a&b" becomes "a%26b".
                    string url = getTokenUrl.Replace("$SERVER_GENERATED_AUTHORIZATION_CODE", Uri.EscapeDataString(code));
                    await HelperClass.MakeNetworkHandler();

                    var downloadString = new DownloadString();
                    // POSTs with an empty body and a 20000 timeout as DownloadString interprets
                    // it; an empty reply leads to the error dialog below.
                    string data = await downloadString.DownloadStringPostJson(url, "", 20000d);
                    if (!string.IsNullOrEmpty(data))
                    {
                        HelperClass.Log("ML Data after code: " + e.Url);
                        var token = HelperClass.JsonDecode<TokenObject>(data, new TokenObject());
                        // A decoded object without an access token is handled as a failed
                        // exchange, and the raw reply is logged.
                        if (!string.IsNullOrEmpty(token.access_token))
                        {
                            logged = true;
                            AppSettings.set("MLAccessToken", token.access_token);
                            AppSettings.set("MLRefreshToken", token.refresh_token);
                            AppSettings.set("MLUserid", token.user_id);
                            // Expiry is stored in local time as expires_in seconds after now; for
                            // example, 21600 gives a moment six hours ahead.
                            AppSettings.set("MLRefreshDate", DateTime.Now.AddSeconds(token.expires_in));

                            await Hide();
                            await AppHelper.ShowDialog(this, "Mercado Livre", "Login efetuado com sucesso!", "Ok");
                            // The page closes only on success, after the dialog is dismissed;
                            // every failure path keeps it open so the user can retry.
                            await Navigation.PopAsync(AppHelper.PushAnimate);
                        }
                        else
                        {
                            await Hide();
                            HelperClass.Log("ML Tkn Error: " + data);
                            await AppHelper.ShowDialog(this, "Mercado Livre", "Erro ao receber autorização. Tente novamente em alguns instantes.", "Ok");
                        }
                    }
                    else
                    {
                        await Hide();
                        await AppHelper.ShowDialog(this, "Mercado Livre", "Erro ao receber autorização. Tente novamente em alguns instantes.", "Ok");
                    }
                }
                else
                {
                    await Hide();
                    HelperClass.Log("ML Empty code: " + e.Url + " -> " + code);
                    await AppHelper.ShowDialog(this, "Mercado Livre", "Erro ao receber autorização. Tente novamente em alguns instantes.", "Ok");
                }
            }
            else
            {
                HelperClass.Log("ML loading: " + e.Url);
            }
        }

        public MLAuthPage()
        {
            InitializeComponent();
            Web.Navigating += Web_Navigating;
            Web.Navigated += OnNavigated;
            HelperClass.MakeNetworkHandler();
            Web.Source = startPage;
        }

        private async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // Cancel counts as finished because Web_Navigating cancels the redirect on purpose.
            if (e.Result == WebNavigationResult.Success || e.Result == WebNavigationResult.Cancel)
            {
                await Hide();
            }
            else
            {
                HelperClass.Log("ML Navigated error: " + e.Url + " -> " + e.Result.ToString());
                // After a failed load, the page is hidden only before login and only for addresses
                // outside the redirect's domain; any exception from Hide is swallowed.
                if (!logged && e != null && e.Url != null && !e.Url.Contains("parcel-app.example"))
                {
                    try
                    {
                        await Hide();
                    }
                    catch
                    { }
                }
            }
        }
    }
}
