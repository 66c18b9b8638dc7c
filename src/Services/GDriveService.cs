using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json.Linq;
using RennoTo.Services;
using Xamarin.Forms;

namespace RennoTo
{
    /// <summary>
    /// Google Drive through Google's sign-in and the Drive v3 API: the lists are files of the
    /// app's data folder (appDataFolder). GAuthenticationPage shows the consent URL and hands the
    /// redirect (http://localhost/auth?code=…) to GetTokens.
    /// </summary>
    public sealed class GDriveService : DriveService
    {
        private const string Api = "https://www.googleapis.com/";
        private const string ClientId = "YOUR_GOOGLE_CLIENT_ID";
        private const string ConsentUrl = "https://accounts.google.com/o/oauth2/v2/auth?client_id=" + ClientId + "&response_type=code&access_type=offline&redirect_uri=http://localhost/auth&scope=" + Api + "auth/drive.appdata";

        public GDriveService() : base("GDrive", "https://oauth2.googleapis.com/token", ClientId)
        {
        }

        public Task<bool> GetTokens(string url, string redirectUri)
        {
            return RequestTokens("authorization_code", HttpUtility.ParseQueryString(new Uri(url).Query)["code"], redirectUri);
        }

        /// <summary>
        /// Renews the access token and returns it; without a sign-in the server accepts, pushes
        /// the sign-in page on the page's navigation and returns null.
        /// </summary>
        public async Task<string> Autenticar(Page page)
        {
            if (await RequestTokens("refresh_token", RefreshToken))
                return AccessToken;
            await page.Navigation.PushAsync(new GAuthenticationPage(ConsentUrl));
            return null;
        }

        public bool CheckAuthStatus()
        {
            return !string.IsNullOrEmpty(RefreshToken);
        }

        public void Logout()
        {
            Forget();
        }

        public Task<int> SaveEncs(int status)
        {
            return SaveList(status);
        }

        /// <summary>
        /// The id of the app-folder file with this name: "" when there is none, null on failure.
        /// </summary>
        private async Task<string> FindId(string name)
        {
            var list = await Send(HttpMethod.Get, Api + "drive/v3/files?spaces=appDataFolder");
            if (string.IsNullOrEmpty(list))
                return null;
            foreach (var file in JObject.Parse(list)["files"])
            {
                if ((string)file["name"] == name)
                    return (string)file["id"];
            }
            return string.Empty;
        }

        protected override async Task<string> Download(string name)
        {
            var id = await FindId(name);
            return string.IsNullOrEmpty(id) ? id : await Send(HttpMethod.Get, Api + "drive/v3/files/" + id + "?alt=media");
        }

        /// <summary>
        /// A missing file is first created (metadata only), then its content is uploaded.
        /// </summary>
        protected override async Task<bool> Upload(string name, string json)
        {
            var id = await FindId(name);
            if (id == string.Empty)
            {
                var created = await Send(HttpMethod.Post, Api + "drive/v3/files", new StringContent(new JObject { ["name"] = name, ["parents"] = new JArray("appDataFolder") }.ToString(), Encoding.UTF8, "application/json"));
                id = string.IsNullOrEmpty(created) ? null : (string)JObject.Parse(created)["id"];
            }
            return id != null && !string.IsNullOrEmpty(await Send(HttpMethod.Patch, Api + "upload/drive/v3/files/" + id + "?uploadType=media", new StringContent(json, Encoding.UTF8, "application/json")));
        }
    }
}
