// Replacement for the web tracking pages of the carriers followed Via WEB (Id 15000 and up): the
// page at a carrier's Url (carriers.json, the url the backend's update gives its parcels) is a plain
// HTML form with the fields the app fills (CKWID, TRWID, CDWID). The other pages the app names are
// static files in data/web, by host and path (a path ending in / is its index.html); any other page
// is not found, with a short HTML body, as a web server answers.
using System;
using System.IO;
using System.Linq;

namespace RennoTo.Servers
{
    static class WebCarrier
    {
        public static (int, string) Answer(string host, string path)
        {
            var carrier = Store.Carriers.FirstOrDefault(c => c["Url"] != null && new Uri((string)c["Url"]).Host == host && new Uri((string)c["Url"]).AbsolutePath == path);
            if (carrier == null)
            {
                var file = Path.Combine(Store.Dir, "web", host, path.TrimStart('/') + (path.EndsWith("/") ? "index.html" : ""));
                return File.Exists(file) ? (200, File.ReadAllText(file)) : (404, "<html><head><title>404 Not Found</title></head><body><h1>Not Found</h1><p>The requested page was not found on this server.</p></body></html>");
            }
            var fields = new[] { ("Ask", "CDWID"), ("Ask2", "CKWID"), ("Ask3", "TRWID") }.Where(f => (string)carrier[f.Item2] != "")
                .Select(f => $"<label>{carrier[f.Item1]} <input id=\"{carrier[f.Item2]}\" name=\"{carrier[f.Item2]}\" class=\"{carrier[f.Item2]}\"></label>");
            return (200, $"<html><body><h1>{carrier["Nome"]}</h1><form>{string.Concat(fields)}<button type=\"submit\">Rastrear</button></form></body></html>");
        }
    }
}
