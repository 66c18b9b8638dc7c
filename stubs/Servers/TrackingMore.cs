// Replacement for TrackingMore's v3 trackings API (api.trackingmore.com): detect, create and get,
// as the app's TrackingMoreNew calls them. A code is known to it once created; its events are
// those of the stored shipment with that code and courier code (slug).
using System;
using System.Linq;
using System.Text.Json.Nodes;

namespace RennoTo.Servers
{
    /// <summary>
    /// Answers three tracking paths from the shared Store: Trackings maps each created number to
    /// its courier code, and events come from matching stored shipments.
    /// </summary>
    static class TrackingMore
    {
        public static (int, string) Answer(string path, string numbers, string body)
        {
            switch (path)
            {
                case "/v3/trackings/detect":
                    var code = (string)JsonNode.Parse(body)["tracking_number"];
                    var couriers = Store.ByCode(code).Where(s => !string.IsNullOrEmpty(s.Slug)).Select(s => new { courier_name = s.Slug, courier_code = s.Slug });
                    return (200, Store.Write(new { code = 200, message = "Success", data = couriers }));
                case "/v3/trackings/create":
                    var created = JsonNode.Parse(body).AsArray().Where(t => !Store.Trackings.ContainsKey((string)t["tracking_number"])).ToList();
                    foreach (var t in created)
                    {
                        Store.Trackings[(string)t["tracking_number"]] = (string)t["courier_code"];
                    }
                    return (200, Store.Write(new { code = 200, message = "Request response is successful", data = created.Select(t => new { tracking_number = (string)t["tracking_number"], courier_code = (string)t["courier_code"] }) }));
                case "/v3/trackings/get":
                    var known = (numbers ?? "").Split(',').Where(Store.Trackings.ContainsKey).ToList();
                    if (!known.Any())
                    {
                        return (200, Store.Write(new { code = 204, message = "No data returned", data = new object[0] }));
                    }
                    return (200, Store.Write(new { code = 200, message = "Request response is successful", data = known.Select(Datum) }));
            }
            return (404, "");
        }

        static object Datum(string number)
        {
            var courier = Store.Trackings[number];
            var events = Store.ByCode(number).Where(s => s.Slug == courier).SelectMany(s => s.Events).OrderByDescending(e => e.Date).ToList();
            // The status is only transit or notfound in this stub, while the real API also reports
            // states such as delivered or exception.
            return new
            {
                id = number,
                tracking_number = number,
                courier_code = courier,
                delivery_status = events.Any() ? "transit" : "notfound",
                latest_event = events.FirstOrDefault()?.Text,
                origin_info = new { carrier_code = courier, trackinfo = events.Select(e => new { checkpoint_date = e.Date.ToString("yyyy-MM-dd HH:mm:ss"), tracking_detail = e.Text, location = e.Location }) },
                destination_info = new { trackinfo = new object[0] }
            };
        }
    }
}
