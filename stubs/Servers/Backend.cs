// Replacement for the app's backend (app.parceltracker.example, premium.parceltracker.example,
// alt.tracking.example): DownloadString.ClientDownloadWeb posts a JSON body to /{op}.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace RennoTo.Servers
{
    static class Backend
    {
        public static (int, string) Answer(string op, string body)
        {
            var req = JsonNode.Parse(body);
            switch (op)
            {
                case "couries":
                    var version = (int)req["version"];
                    return (200, Store.Write(Store.Carriers.Where(c => (int)c["MINVER"] <= version && ((int)c["MAXVER"] == 0 || version <= (int)c["MAXVER"]))));
                case "search":
                    var search = ((string)req["search"] ?? "").Trim();
                    var document = search.Any(char.IsLetter) ? "" : Store.Digits(search);
                    var byCode = Store.ByCode(search).Select(s => Reply(s, s.Slug));
                    // The app asks each carrier of the reply for all the document's parcels, so each
                    // carrier is named once.
                    var byDocument = Store.Shipments.Where(s => document != "" && Store.Digits(s.Document) == document).DistinctBy(s => s.Carrier).Select(s => Reply(s, s.Code));
                    return (200, Store.Write(byCode.Concat(byDocument)));
                case "upd":
                    return (200, Store.Write(req["encdatareq"].AsArray().SelectMany(Update)));
                case "upt":
                    Store.Reports.AddRange(req.AsArray().Select(r => r.DeepClone()));
                    return (200, "true");
                case "adl":
                    foreach (var item in req.AsArray())
                    {
                        var upid = (string)item["upid"];
                        if (!Store.Alerts.ContainsKey(upid))
                        {
                            Store.Alerts[upid] = new Dictionary<string, JsonNode>();
                        }
                        Store.Alerts[upid][(string)item["codigo"]] = item.DeepClone();
                    }
                    return (200, "true");
                case "chg":
                    if (!(bool)req["Enabled"])
                    {
                        Store.Alerts.Remove((string)req["upid"]);
                    }
                    return (200, "true");
                case "del":
                    if (Store.Alerts.TryGetValue((string)req["upid"], out var alerts))
                    {
                        alerts.Remove((string)req["codigo"]);
                    }
                    return (200, "true");
                case "ver":
                    // The published release; the app compares its build with its own.
                    return (200, Store.Write(new { build = (int)Store.AppVersion["build"], version = (string)Store.AppVersion["version"], HasUpdate = true }));
                case "ads":
                    return (200, Store.Write(Store.Ads));
            }
            return (404, "");
        }

        /// <summary>
        /// A SearchReply for the carrier of a stored shipment.
        /// </summary>
        static object Reply(Shipment shipment, string tracker)
        {
            var c = Store.Carrier(shipment.Carrier);
            return new
            {
                Id = shipment.Carrier,
                Nome = (string)c["Nome"],
                Tracker = tracker,
                Cookie = (string)c["Cookie"],
                Icon = (string)c["Icon"],
                Success = (uint)c["SUCCESS"],
                PremiumOnly = (bool)c["PREMIUMONLY"],
                version = (int)c["VERSION"],
                IsLocal = false,
                Enabled = (bool)c["Enabled"],
                UpdateLocalOnly = (bool)c["UpdateLocalOnly"]
            };
        }

        /// <summary>
        /// One asked code (EncDataReq) answered in the shape of the app's TrackerViewObject: the
        /// stored shipment of that code, or each one of that CPF/CNPJ, with that carrier (tipo). A
        /// web carrier's parcel is found at its page (url).
        /// </summary>
        static IEnumerable<object> Update(JsonNode asked)
        {
            var codigo = (string)asked["codigo"];
            var tipo = (int)asked["tipo"];
            var document = codigo.Any(char.IsLetter) ? "" : Store.Digits(codigo);
            var url = (string)Store.Carrier(tipo)?["Url"];
            return Store.ByCode(codigo).Concat(Store.Shipments.Where(s => document != "" && Store.Digits(s.Document) == document)).Where(s => s.Carrier == tipo).DefaultIfEmpty().Select(shipment =>
            {
                var events = shipment?.Events.OrderByDescending(e => e.Date).ToList() ?? new List<TrackEvent>();
                return (object)new
                {
                    codigo = shipment?.Code ?? codigo,
                    type = tipo,
                    Tracker = shipment?.Slug ?? (string)asked["Tracker"],
                    cookie = (string)asked["cookie"],
                    url,
                    updatestatus = events.Any() || url != null ? 1 : 2,
                    objetos = events.Select(e => new { situacao = e.Text, data = e.Date.ToString("dd/MM/yyyy HH:mm"), origem = e.Location ?? "", destino = "", latitude = 0d, longitude = 0d })
                };
            });
        }
    }
}
