// Replacement for Mercado Livre's sign-in (auth.mercadolivre.com.br), its API (api.mercadolibre.com:
// oauth/token, users/me, orders/search?buyer=) and the app's own sign-in landing page
// (www.parcels-app.example/auth), which hands the code to the app as rennoto://auth?id_token=CODE.
// The apps' registered redirects and the users with their orders are read from data/mercadolivre.json.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace RennoTo.Servers
{
    static class MercadoLivre
    {
        static readonly JsonNode Data = JsonNode.Parse(Recent(File.ReadAllText(Path.Combine(Store.Dir, "mercadolivre.json"))));

        /// <summary>
        /// The file's dates are moved so that its newest one was yesterday, as the store's
        /// shipments are.
        /// </summary>
        static string Recent(string json)
        {
            const string date = @"\d{4}-\d\d-\d\d(?=T)";
            var shift = DateTime.Today.AddDays(-1) - Regex.Matches(json, date).Max(m => DateTime.Parse(m.Value));
            return Regex.Replace(json, date, m => DateTime.Parse(m.Value).Add(shift).ToString("yyyy-MM-dd"));
        }

        public static (int, string) Answer(HttpRequest request)
        {
            var path = request.Path.Value;
            switch (request.Host.Host.ToLowerInvariant() + path)
            {
                case "auth.mercadolivre.com.br/authorization":
                    var redirect = (string)Data["apps"][request.Query["client_id"].ToString()];
                    return redirect == null ? (400, "{\"error\":\"invalid_client\"}") : SignIn.Authorize(redirect, Data["users"][0]["id"].ToString());
                case "www.parcels-app.example/auth":
                    return (302, "rennoto://auth?id_token=" + Uri.EscapeDataString(request.Query["code"].ToString()));
                case "api.mercadolibre.com/oauth/token":
                    return SignIn.Token(request.Query, 21600);
            }
            var account = SignIn.Account(request);
            var user = Data["users"].AsArray().FirstOrDefault(u => u["id"].ToString() == account);
            if (user == null)
            {
                return (401, "{\"message\":\"invalid access token\",\"error\":\"unauthorized\",\"status\":401}");
            }
            if (path == "/users/me")
            {
                var me = user.DeepClone().AsObject();
                me.Remove("orders");
                return (200, me.ToJsonString());
            }
            if (path == "/orders/search")
            {
                return request.Query["buyer"] != account ? (403, "{\"message\":\"forbidden\",\"status\":403}") : (200, Store.Write(new { results = user["orders"] }));
            }
            return (404, "");
        }
    }
}
