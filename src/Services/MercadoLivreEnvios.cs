/*
 * Imports the user's Mercado Livre orders as parcels through the Mercado Livre REST API.
 * CheckMLToken renews the stored tokens when their date has passed and proves the access token
 * with a users/me call. SyncML reads MLUserid and MLAccessToken, searches the buyer's orders, and
 * adds each new shipment with a one-line status built from the words in MLStatus. Every call goes
 * through Get, which attaches the token as a Bearer header.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RennoTo;
using RennoTo.Helpers;
using RennoTo.Models;
using RennoTo.Services;
using RennoTo.Views;

namespace RastreadorBasics.Shared.Plugins
{
    /// <summary>
    /// The user's Mercado Livre purchases as parcels (type MERCADOENVIOS), through the tokens the
    /// sign-in keeps in the ML settings (MLAccessToken, MLRefreshToken, MLUserid, MLRefreshDate).
    /// </summary>
    public class MercadoLivreEnvios
    {
        private const string Api = "https://api.mercadolibre.com/";
        private const string RefreshUrl = Api + "oauth/token?grant_type=refresh_token&client_id=YOUR_ML_CLIENT_ID&client_secret=YOUR_ML_CLIENT_SECRET&refresh_token=";

        /// <summary>
        /// True as soon as a refresh token is stored. The token is not checked against the server
        /// here.
        /// </summary>
        public bool IsAuthenticate()
        {
            return !string.IsNullOrEmpty(AppSettings.get("MLRefreshToken", string.Empty));
        }

        /// <summary>
        /// Renews the tokens once MLRefreshDate has passed, then asks for the user: true when the
        /// access token is accepted.
        /// </summary>
        public async Task<bool> CheckMLToken(string access, string refresh)
        {
            // A missing MLRefreshDate reads as DateTime.MinValue, so the first check always
            // renews.
            if (AppSettings.get("MLRefreshDate", DateTime.MinValue) <= DateTime.Now)
            {
                // A null download is decoded as an empty string. A refresh that yields no access
                // token returns false and leaves the stored tokens untouched.
                var token = HelperClass.JsonDecode(await new DownloadString().DownloadStringML(RefreshUrl + refresh) ?? "", new TokenObject());
                if (string.IsNullOrEmpty(token?.access_token)) return false;
                AppSettings.set("MLAccessToken", token.access_token);
                AppSettings.set("MLRefreshToken", token.refresh_token);
                // expires_in is in seconds, so 21600 puts the next renewal six hours ahead.
                AppSettings.set("MLRefreshDate", DateTime.Now.AddSeconds(token.expires_in));
                access = token.access_token;
            }
            // After a renewal the new token is sent, otherwise the one passed in. Any non-null
            // body counts as accepted.
            return await Get("users/me", access) != null;
        }

        /// <summary>
        /// Adds the shipments of the user's orders that no list holds yet: the ones still under
        /// way, or all of them when MLAddAllEncs is on. True when any was added.
        /// </summary>
        public async Task<bool> SyncML(bool showMsg)
        {
            var orders = await Get("orders/search?buyer=" + AppSettings.get("MLUserid", string.Empty), AppSettings.get("MLAccessToken", string.Empty));
            if (orders == null)
            {
                if (showMsg) await AppHelper.ShowDialog(OneDrivePage.oneDrivePage, "Mercado Livre", "Não foi possível buscar as encomendas do Mercado Livre no momento.", "Ok");
                return false;
            }
            var all = AppSettings.get("MLAddAllEncs", false);
            var words = AppSettings.get("MLStatus", new MLStatus());
            int added = 0;
            foreach (var order in JObject.Parse(orders)["results"])
            {
                var shipping = order["shipping"];
                var code = (string)shipping["id"];
                var status = (string)shipping["status"];
                var substatus = (string)shipping["substatus"];
                // Skips orders without a shipment id and shipments already stored. Unless
                // MLAddAllEncs is on, it also skips shipments in delivered, not_delivered or
                // cancelled.
                if (code == null || AppSettings.EncomendaExists(code, true) || AppSettings.EncomendaExists(code, 2) ||
                    !all && (status == "delivered" || status == "not_delivered" || status == "cancelled"))
                    continue;
                // For example, status "shipped" with no word in MLStatus and substatus "x" mapped
                // to "Y" gives "shipped - Y"; an empty substatus leaves just the status word.
                var text = Word(words?.status, status) + (string.IsNullOrEmpty(substatus) ? "" : " - " + Word(words?.substatus, substatus));
                // The name comes from the first item of the order, so an order without items fails
                // here.
                var item = new TrackerViewObject { codigo = code, nome = (string)order["order_items"][0]["item"]["title"], type = Constants.MERCADOENVIOS, Tracker = (string)shipping["tracking_number"], updatestatus = 1, LastNetUpdate = DateTime.Now };
                item.objetos = new List<StatusObject> { new StatusObject(text, ((DateTime)shipping["last_updated"]).ToString("dd/MM/yyyy HH:mm")) };
                item.situacao = text;
                // Each shipment is stored as soon as it is read, so the count reflects what was
                // added even if a later order fails.
                await AppSettings.AddEncomenda(0, item, false);
                added++;
            }
            if (showMsg) await AppHelper.ShowDialog(OneDrivePage.oneDrivePage, "Mercado Livre", added + " encomendas do Mercado Livre foram adicionadas.", "Ok");
            return added > 0;
        }

        /// <summary>
        /// Falls back to the raw API code when there is no dictionary or no entry for the key.
        /// </summary>
        private static string Word(Dictionary<string, string> words, string key)
        {
            return words != null && words.TryGetValue(key, out var word) ? word : key;
        }

        private static Task<string> Get(string path, string access)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, Api + path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", access);
            return DownloadString.Send(request, HelperClass.Timeout, r => r.Content.ReadAsStringAsync());
        }
    }
}
