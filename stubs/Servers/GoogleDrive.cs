// Replacement for Google's sign-in (accounts.google.com, oauth2.googleapis.com/token) and the
// Drive v3 API (www.googleapis.com/drive/v3, /upload/drive/v3): the app-data files of the
// signed-in account, kept in its folder, with the file name as id.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace RennoTo.Servers
{
    /// <summary>
    /// Sends sign-in paths to SignIn, then serves the signed-in account's folder.
    /// </summary>
    static class GoogleDrive
    {
        public static (int, string) Answer(HttpRequest request, string body)
        {
            var path = request.Path.Value;
            if (path == "/o/oauth2/v2/auth")
            {
                return SignIn.Authorize(request.Query["redirect_uri"], "local");
            }
            if (path == "/token")
            {
                return SignIn.Token(new QueryCollection(QueryHelpers.ParseQuery(body)), 3599);
            }
            var account = SignIn.Account(request);
            if (account == null)
            {
                return (401, "{\"error\":{\"code\":401,\"message\":\"Invalid Credentials\"}}");
            }
            var folder = SignIn.Folder("gdrive", account);
            if (path == "/drive/v3/files")
            {
                if (request.Method == "POST")
                {
                    var created = Path.GetFileName((string)JsonNode.Parse(body)["name"]);
                    // An existing file of that name is emptied here, whereas Drive would create a
                    // second file with a new id.
                    File.WriteAllText(Path.Combine(folder, created), "");
                    return (200, Store.Write(new { id = created, name = created }));
                }
                return (200, Store.Write(new { files = Directory.GetFiles(folder).Select(f => new { id = Path.GetFileName(f), name = Path.GetFileName(f) }) }));
            }
            var name = Path.GetFileName(path);
            var file = Path.Combine(folder, name);
            if (!File.Exists(file))
            {
                return (404, "{\"error\":{\"code\":404,\"message\":\"File not found: " + name + "\"}}");
            }
            if (path.StartsWith("/upload/drive/v3/files/") && request.Method == "PATCH")
            {
                File.WriteAllText(file, body);
                return (200, Store.Write(new { id = name, name }));
            }
            return path.StartsWith("/drive/v3/files/") && request.Query["alt"] == "media" ? (200, File.ReadAllText(file)) : (404, "");
        }
    }
}
