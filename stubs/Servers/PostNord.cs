// Replacement for PostNord's track-and-trace API (api2.postnord.com recipientview), as the app's
// SwedenPost reads it: the stored shipments with courier code "sweden-posten", events oldest first.
using System.Linq;

namespace RennoTo.Servers
{
    static class PostNord
    {
        public static (int, string) Answer(string path, string id)
        {
            if (path != "/rest/shipment/v5/trackandtrace/recipientview")
            {
                return (404, "");
            }
            var shipments = Store.ByCode(id).Where(s => s.Slug == "sweden-posten").Select(s => new
            {
                shipmentId = s.Code,
                items = new[]
                {
                    new
                    {
                        itemId = s.Code,
                        events = s.Events.OrderBy(e => e.Date).Select(e => new { eventTime = e.Date, eventDescription = e.Text, location = new { country = e.Location } })
                    }
                }
            });
            return (200, Store.Write(new { TrackingInformationResponse = new { shipments } }));
        }
    }
}
