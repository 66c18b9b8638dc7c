using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace RennoTo.Services
{
    /// <summary>
    /// OneDrive through Microsoft's sign-in and Microsoft Graph: the lists are files of the app's
    /// folder (special/approot). AuthenticationPage shows GetStartUri, then GetCodeUri; each ends
    /// at the redirect URL with ?code=, which ContinueGetTokens exchanges.
    /// </summary>
    public sealed class OneDriveService : DriveService
    {
        private const string SignIn = "https://login.microsoftonline.com/common/oauth2/v2.0/";
        private const string AppFolder = "https://graph.microsoft.com/v1.0/me/drive/special/approot:/";
        private const string ClientId = "YOUR_ONEDRIVE_CLIENT_ID";
        private const string RedirectUrl = "https://tracker-auth.example/oauth20.php";

        public OneDriveService() : base("OneDrive", SignIn + "token", ClientId)
        {
        }

        public Uri GetCodeUri()
        {
            return new Uri(SignIn + "authorize?client_id=" + ClientId + "&response_type=code&scope=files.readwrite.appfolder%20offline_access&redirect_uri=" + Uri.EscapeDataString(RedirectUrl));
        }

        /// <summary>
        /// The same request, letting the user pick the account first.
        /// </summary>
        public Uri GetStartUri()
        {
            return new Uri(GetCodeUri().AbsoluteUri + "&prompt=select_account");
        }

        public Task<bool> ContinueGetTokens(Uri uri)
        {
            return RequestTokens("authorization_code", HttpUtility.ParseQueryString(uri.Query)["code"], RedirectUrl);
        }

        /// <summary>
        /// Signed in as far as the stored tokens tell, with no network call.
        /// </summary>
        public bool CheckAuthenticate()
        {
            return !string.IsNullOrEmpty(RefreshToken);
        }

        /// <summary>
        /// Renews the access token: true when the server still accepts the sign-in.
        /// </summary>
        public Task<bool> CheckAuthStatus()
        {
            return RequestTokens("refresh_token", RefreshToken);
        }

        public Task Logout()
        {
            Forget();
            return Task.CompletedTask;
        }

        public async Task<int> Save()
        {
            int pendentes = await SavePendentes();
            int finalizadas = await SaveFinalizadas();
            int web = await SaveWeb();
            return pendentes < 0 || finalizadas < 0 || web < 0 ? -1 : pendentes + finalizadas + web;
        }

        public Task<int> SavePendentes()
        {
            return SaveList(0);
        }

        public Task<int> SaveFinalizadas()
        {
            return SaveList(1);
        }

        public Task<int> SaveWeb()
        {
            return SaveList(2);
        }

        protected override Task<string> Download(string name)
        {
            return Send(HttpMethod.Get, AppFolder + name + ":/content");
        }

        protected override async Task<bool> Upload(string name, string json)
        {
            return !string.IsNullOrEmpty(await Send(HttpMethod.Put, AppFolder + name + ":/content", new StringContent(json, Encoding.UTF8, "application/json")));
        }
    }
}
