using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RennoTo.Helpers;
using RennoTo.Models;

namespace RennoTo.Services
{
    /// <summary>
    /// What OneDriveService and GDriveService share: the tokens kept in AppSettings, the token
    /// endpoint call, and the three lists (0 pendentes, 1 finalizadas, 2 web) kept on the drive as
    /// JSON files of List&lt;TrackerViewObject&gt;.
    /// </summary>
    public abstract class DriveService
    {
        private static readonly string[] Names = { "pendentes.json", "finalizadas.json", "web.json" };
        private readonly string key;
        private readonly string tokenUrl;
        private readonly string clientId;

        protected DriveService(string key, string tokenUrl, string clientId)
        {
            this.key = key;
            this.tokenUrl = tokenUrl;
            this.clientId = clientId;
        }

        public string AccessToken
        {
            get { return AppSettings.get(key + "AccessToken", string.Empty); }
        }

        public string RefreshToken
        {
            get { return AppSettings.get(key + "RefreshToken", string.Empty); }
        }

        /// <summary>
        /// Exchanges a sign-in code (grant "authorization_code") or the refresh token (grant
        /// "refresh_token") for tokens and keeps them. A reply without a new refresh token keeps
        /// the stored one.
        /// </summary>
        protected async Task<bool> RequestTokens(string grant, string value, string redirectUri = null)
        {
            if (string.IsNullOrEmpty(value)) return false;
            var form = new Dictionary<string, string> { ["client_id"] = clientId, ["grant_type"] = grant };
            form[grant == "refresh_token" ? "refresh_token" : "code"] = value;
            if (redirectUri != null) form["redirect_uri"] = redirectUri;
            var token = HelperClass.JsonDecode(await Send(HttpMethod.Post, tokenUrl, new FormUrlEncodedContent(form), false) ?? "", new TokenObject());
            if (string.IsNullOrEmpty(token?.access_token)) return false;
            AppSettings.set(key + "AccessToken", token.access_token);
            if (!string.IsNullOrEmpty(token.refresh_token)) AppSettings.set(key + "RefreshToken", token.refresh_token);
            return true;
        }

        protected void Forget()
        {
            AppSettings.del(key + "AccessToken");
            AppSettings.del(key + "RefreshToken");
        }

        /// <summary>
        /// The reply text; "" when the server has no such file (404); null on any other failure.
        /// </summary>
        protected Task<string> Send(HttpMethod method, string url, HttpContent content = null, bool signed = true)
        {
            var request = new HttpRequestMessage(method, url) { Content = content };
            if (signed) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
            return DownloadString.Send(request, HelperClass.Timeout, r => r.Content.ReadAsStringAsync(), string.Empty);
        }

        protected abstract Task<string> Download(string name);

        protected abstract Task<bool> Upload(string name, string json);

        /// <summary>
        /// Adds to each list the drive's parcels whose code no local list holds. Returns how many
        /// were added, or -1 when a file could not be read.
        /// </summary>
        public async Task<int> Restore()
        {
            int added = 0;
            for (int status = 0; status < Names.Length; status++)
            {
                var json = await Download(Names[status]);
                if (json == null) return -1;
                foreach (var item in HelperClass.JsonDecode(json, new List<TrackerViewObject>()) ?? new List<TrackerViewObject>())
                {
                    if (item.codigo != null && !AppSettings.EncomendaExists(item.codigo, true) && !AppSettings.EncomendaExists(item.codigo, 2))
                    {
                        await AppSettings.AddEncomenda(status, item, false);
                        added++;
                    }
                }
            }
            return added;
        }

        /// <summary>
        /// Uploads one list; returns its count, or -1 on failure.
        /// </summary>
        protected async Task<int> SaveList(int status)
        {
            var list = await AppSettings.GetEncomendas(status);
            return await Upload(Names[status], HelperClass.JsonEncode(list)) ? list.Count : -1;
        }
    }
}
