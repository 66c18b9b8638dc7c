// Replacement for Microsoft's sign-in (login.microsoftonline.com) and OneDrive through Microsoft
// Graph (graph.microsoft.com): the files of the app's folder (me/drive/special/approot:/NAME:/content),
// read and written in the signed-in account's folder.
using System.IO;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace RennoTo.Servers
{
    /// <summary>
    /// Serves sign-in through SignIn, then the files in the app folder of the signed-in account.
    /// </summary>
    static class OneDrive
    {
        const string AppFolder = "/v1.0/me/drive/special/approot:/", Content = ":/content";

        public static (int, string) Answer(HttpRequest request, string body)
        {
            var path = request.Path.Value;
            if (path.EndsWith("/oauth2/v2.0/authorize"))
            {
                return SignIn.Authorize(request.Query["redirect_uri"], "local");
            }
            if (path.EndsWith("/oauth2/v2.0/token"))
            {
                return SignIn.Token(new QueryCollection(QueryHelpers.ParseQuery(body)), 3600);
            }
            var account = SignIn.Account(request);
            if (account == null)
            {
                return (401, "{\"error\":{\"code\":\"InvalidAuthenticationToken\"}}");
            }
            if (!path.StartsWith(AppFolder) || !path.EndsWith(Content))
            {
                return (404, "");
            }
            var name = Path.GetFileName(path[AppFolder.Length..^Content.Length]);
            var file = Path.Combine(SignIn.Folder("onedrive", account), name);
            if (request.Method == "PUT")
            {
                File.WriteAllText(file, body);
                // Always 201, even when a file is replaced, where Graph answers 200.
                return (201, Store.Write(new { id = name, name, size = new FileInfo(file).Length }));
            }
            return File.Exists(file) ? (200, File.ReadAllText(file)) : (404, "{\"error\":{\"code\":\"itemNotFound\"}}");
        }
    }
}
