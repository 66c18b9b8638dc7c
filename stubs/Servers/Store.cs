// The replacement servers' store: carriers, shipments, the app version and the ad settings, read
// from the data files at start, plus what the app and the tests add.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RennoTo.Servers
{
    public class Shipment
    {
        public string Code { get; set; }
        public int Carrier { get; set; }
        public string Slug { get; set; }
        public string Document { get; set; }
        public List<TrackEvent> Events { get; set; } = new List<TrackEvent>();
    }

    public class TrackEvent
    {
        public DateTime Date { get; set; }
        public string Text { get; set; }
        public string Location { get; set; }
    }

    static class Store
    {
        public static readonly object Lock = new object();
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public static readonly string Dir = Path.Combine(Path.GetDirectoryName(typeof(Store).Assembly.Location), "data");
        public static readonly List<JsonObject> Carriers = Read<List<JsonObject>>("carriers.json");
        public static readonly List<Shipment> Shipments = Recent(Read<List<Shipment>>("shipments.json"));
        public static readonly JsonObject AppVersion = Read<JsonObject>("appversion.json");
        public static readonly JsonObject Ads = Read<JsonObject>("ads.json");
        public static readonly JsonObject StatusLists = Read<JsonObject>("StatusLists.json");
        public static readonly JsonObject MLStatus = Read<JsonObject>("MLStatus.json");
        // Posted by the app: alerts per device (upid -> code -> record), and carrier reports.
        public static readonly Dictionary<string, Dictionary<string, JsonNode>> Alerts = new Dictionary<string, Dictionary<string, JsonNode>>();
        public static readonly List<JsonNode> Reports = new List<JsonNode>();
        // TrackingMore trackings created through its API: code -> courier code.
        public static readonly Dictionary<string, string> Trackings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        static T Read<T>(string name)
        {
            return JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(Dir, name)), Json);
        }

        /// <summary>
        /// The data file's dates are moved so that its newest event was yesterday, so the store
        /// stays as recent on every day it runs.
        /// </summary>
        static List<Shipment> Recent(List<Shipment> shipments)
        {
            var shift = DateTime.Today.AddDays(-1) - shipments.SelectMany(s => s.Events).Max(e => e.Date).Date;
            shipments.ForEach(s => s.Events.ForEach(e => e.Date += shift));
            return shipments;
        }

        public static string Write(object value)
        {
            return JsonSerializer.Serialize(value, Json);
        }

        public static IEnumerable<Shipment> ByCode(string code)
        {
            return Shipments.Where(s => string.Equals(s.Code, code?.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string Digits(string text)
        {
            return new string((text ?? "").Where(char.IsDigit).ToArray());
        }

        public static JsonObject Carrier(int id)
        {
            return Carriers.FirstOrDefault(c => (int)c["Id"] == id);
        }
    }
}
