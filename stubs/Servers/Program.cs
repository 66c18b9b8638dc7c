// Replacement for the outside servers the app calls (its backend, the app-data files, TrackingMore,
// PostNord, the translator, Mercado Livre, OneDrive, Google Drive and the web carriers' pages): one
// ASP.NET Core program that answers by Host header from the store (Store.cs). The app reaches it
// through the network stand-in (RENNOTO_NET).
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RennoTo.Servers
{
    public static class ReplacementServers
    {
        static WebApplication running;

        /// <summary>
        /// The folder that keeps what the app stored on the servers (sign-ins and drive files)
        /// from one run to the next, unless a start names another.
        /// </summary>
        public static readonly string DefaultState = Path.Combine(Path.GetTempPath(), "rennoto-servers");

        /// <summary>
        /// Starts the servers on 127.0.0.1 (a free port when port is 0), keeping their state in
        /// the state folder, and returns their base url.
        /// </summary>
        public static async Task<string> StartAsync(int port = 0, string state = null)
        {
            running = Build(new[] { "--urls", "http://127.0.0.1:" + port }, state ?? DefaultState);
            await running.StartAsync();
            return running.Urls.First().TrimEnd('/');
        }

        public static void AddShipment(string code, int carrier, string slug = "", string document = "")
        {
            lock (Store.Lock)
            {
                Store.Shipments.Add(new Shipment { Code = code, Carrier = carrier, Slug = slug, Document = document });
            }
        }

        /// <summary>
        /// Adds an event to the stored shipments with this code (now, when no date is given).
        /// </summary>
        public static void AddEvent(string code, string text, string location = "", DateTime? date = null)
        {
            lock (Store.Lock)
            {
                Store.ByCode(code).ToList().ForEach(s => s.Events.Add(new TrackEvent { Date = date ?? DateTime.Now, Text = text, Location = location }));
            }
        }

        /// <summary>
        /// The alerts the app keeps on the backend ("adl", "del", "chg"): the records of one device's
        /// upid, by code.
        /// </summary>
        public static JsonNode[] Alerts(string upid)
        {
            lock (Store.Lock)
            {
                return Store.Alerts.TryGetValue(upid, out var list) ? list.Values.ToArray() : new JsonNode[0];
            }
        }

        /// <summary>
        /// Publishes a release of the app in the store: the backend's "ver" announces it.
        /// </summary>
        public static void PublishAppVersion(int build, string version)
        {
            lock (Store.Lock)
            {
                Store.AppVersion["build"] = build;
                Store.AppVersion["version"] = version;
            }
        }

        internal static WebApplication Build(string[] args, string state)
        {
            SignIn.Open(state);
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = Store.Dir });
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Run(Answer);
            return app;
        }

        static async Task Answer(HttpContext context)
        {
            var request = context.Request;
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            var path = request.Path.Value;
            (int, string) reply;
            lock (Store.Lock)
            {
                reply = request.Host.Host.ToLowerInvariant() switch
                {
                    "app.parceltracker.example" or "premium.parceltracker.example" or "alt.tracking.example" => Backend.Answer(path.Trim('/'), body),
                    "app-data.example" => path == "/StatusLists.json" ? (200, Store.Write(Store.StatusLists)) : path == "/MLStatus.json" ? (200, Store.Write(Store.MLStatus)) : (404, ""),
                    "api.trackingmore.com" => TrackingMore.Answer(path, request.Query["tracking_numbers"], body),
                    "api2.postnord.com" => PostNord.Answer(path, request.Query["id"]),
                    "api.microsofttranslator.com" => Translator.Answer(path, request.Query["texts"], request.Query["to"]),
                    "login.microsoftonline.com" or "graph.microsoft.com" => OneDrive.Answer(request, body),
                    "accounts.google.com" or "oauth2.googleapis.com" or "www.googleapis.com" => GoogleDrive.Answer(request, body),
                    "auth.mercadolivre.com.br" or "api.mercadolibre.com" or "www.parcels-app.example" => MercadoLivre.Answer(request),
                    var host => WebCarrier.Answer(host, path)
                };
            }
            context.Response.StatusCode = reply.Item1;
            if (reply.Item1 == 302) context.Response.Headers.Location = reply.Item2;
            context.Response.ContentType = reply.Item2.StartsWith("<") ? "text/html; charset=utf-8" : "application/json; charset=utf-8";
            await context.Response.WriteAsync(reply.Item2);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = ReplacementServers.Build(args, ReplacementServers.DefaultState);
            app.Start();
            Console.WriteLine("Replacement servers at " + string.Join(" ", app.Urls));
            app.WaitForShutdown();
        }
    }
}
