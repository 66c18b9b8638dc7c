/*
 * Fetches tracking events for a parcel code from the PostNord track-and-trace JSON endpoint and
 * records the outcome on a TrackerViewObject. VerificaEncomenda calls Download, retrying once
 * after a pause, and handles an empty shipments array before deserializing into the nested Root
 * classes. It then turns the events of the first item of the first shipment into StatusObject
 * entries. Every path except a null input sets updatestatus and schedules LastNetUpdate on the
 * passed object, so callers read the result from both the return value and those fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using RennoTo.Helpers;

namespace RennoTo
{
    public class SwedenPost : ILPlugin
    {
        public int Id => Constants.INTERNACIONAL;
        public string Name => "PostNord (Suécia)";
        public string Info => "Rastreio pela PostNord";

        /// <summary>
        /// Returns 0 only for a null input. The empty-shipments path returns whatever updatestatus
        /// loadEmptyPackage leaves. Every other path returns the updatestatus it writes: 1 when
        /// events were found, 10 when a shipments list parsed but gave no events, and 3 for failed
        /// downloads, exceptions or any unmatched case. With isBGAgent true, an empty event list
        /// skips the 10 branch and ends at 3.
        /// </summary>
        public async Task<int> VerificaEncomenda(TrackerViewObject toall, bool isBGAgent = false)
        {
            if (toall == null)
                return 0;

            try
            {

                var objetos = new List<StatusObject>();


                // The code is upper-cased here, in the retry and in the stored url, so input such
                // as "ab12se" is sent as "AB12SE".
                var html = await Download(toall.codigo.ToUpper());

                // Download returns null on an error or timeout, so a missing body gets one retry
                // after three seconds. A second failure leaves html empty, and the method falls
                // through to status 3.
                if (string.IsNullOrEmpty(html))
                {
                    await Task.Delay(3000);

                    html = await Download(toall.codigo.ToUpper());
                }

                if (!string.IsNullOrEmpty(html))
                {

                    // This raw text check runs before deserializing. An empty shipments array goes
                    // to loadEmptyPackage, and the next update is pushed four hours out instead of
                    // the usual 70 to 119 minutes.
                    if (html.Contains("shipments\":[]"))
                    {
                        new FormatObject().loadEmptyPackage(toall, true);
                        toall.LastNetUpdate = DateTime.Now.AddHours(4);
                        return toall.updatestatus;
                    }

                    var result = Helpers.HelperClass.JsonDecode<Root>(html, new Root());


                    // Each link of the chain is null-checked before indexing. Only
                    // shipments[0].items[0] is read, so any further shipments or items in the
                    // response are ignored.
                    if (result.TrackingInformationResponse != null &&
                        result.TrackingInformationResponse.shipments != null &&
                        result.TrackingInformationResponse.shipments.Any() &&
                        result.TrackingInformationResponse.shipments[0].items != null &&
                        result.TrackingInformationResponse.shipments[0].items.Any() &&
                        result.TrackingInformationResponse.shipments[0].items[0].events != null)
                    {

                        foreach (var r in result.TrackingInformationResponse.shipments[0].items[0].events)
                        {
                            // The event time becomes a day/month/year hour:minute string, which is
                            // the form StatusObject receives here.
                            var date = r.eventTime.ToString("dd/MM/yyyy HH:mm");

                            var status = r.eventDescription.Trim();

                            // The location may be absent from an event, in which case country is
                            // passed as null.
                            var country = r.location?.country;

                            var so = new StatusObject(status, date, country, "", 0d, 0d);


                            // Inserting at index 0 reverses the API order, so events A, B, C end
                            // up as C, B, A.
                            objetos.Insert(0, so);

                        }

                        if (objetos.Any())
                        {
                            toall.objetos = objetos;
                            toall.Tracker = "sweden-posten";
                            toall.updatestatus = 1;
                            toall.cookie = "SWEDENPOSTENAPI";
                            // Random.Next excludes its upper bound, so the next update lands 70 to
                            // 119 minutes ahead.
                            toall.LastNetUpdate = DateTime.Now.AddMinutes(new Random().Next(70, 120));
                            toall.url = "https://www.postnord.se/en/our-tools/track-and-trace?shipmentId=" + toall.codigo.ToUpper();
                            toall.type = Constants.INTERNACIONAL;
                            return 1;
                        }
                        else
                        {
                            if (!isBGAgent)
                            {


                                toall.updatestatus = 10;
                                toall.LastNetUpdate = DateTime.Now.AddMinutes(new Random().Next(70, 120));
                                return toall.updatestatus;

                            }

                        }
                    }
                    else
                    {
                        // Reached when the chain stopped before the events list. If a shipments
                        // list still parsed, the result is 10; otherwise control falls through to
                        // status 3.
                        if (!objetos.Any())
                        {
                            if (result.TrackingInformationResponse != null &&
                                       result.TrackingInformationResponse.shipments != null)
                            {

                                toall.updatestatus = 10;
                                toall.LastNetUpdate = DateTime.Now.AddMinutes(new Random().Next(70, 120));
                                return toall.updatestatus;
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here, from parsing or from building the status list, is logged and
                // ends at status 3 below.
                Helpers.HelperClass.Log("Sweden.VerificaEncomenda: " + ex.Message + " - " + ex.StackTrace);
            }

            // This is the shared fallback for a missing body, exceptions and every case not
            // returned above.
            toall.updatestatus = 3;
            toall.LastNetUpdate = DateTime.Now.AddMinutes(new Random().Next(70, 120));
            return toall.updatestatus;
        }

        /// <summary>
        /// Builds the recipient-view URL with the code and English locale, then returns the raw
        /// response body. It returns null if the request throws, times out, is cancelled or yields
        /// no response.
        /// </summary>
        public async Task<string> Download(string codigo)
        {
            string ret = null;
             var url = "https://api2.postnord.com/rest/shipment/v5/trackandtrace/recipientview?id=" + codigo + "&locale=en";

            try
            {
                // Passing false keeps the shared handler open when this client is disposed, so
                // later calls can reuse it.
                using (HttpClient httpClient = new HttpClient(Helpers.HelperClass.MyHttpHandler2, false))
                {
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (Macintosh; Intel Mac OS X 10_15_7) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/113.0.0.0 Safari/537.36");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("accept", "application/json, text/plain, */*");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("authority", "api2.postnord.com");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("accept-language", "pt-BR,pt;q=0.9,en-US;q=0.8,en;q=0.7");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("origin", "https://www.postnord.se");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("dnt", "1");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("referer", "https://www.postnord.se/");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua", "\"Google Chrome\";v=\"113\", \"Chromium\";v=\"113\", \"Not-A.Brand\";v=\"24\"");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Connection", "keep-alive");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua-mobile", "?0");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("sec-ch-ua-platform", "\"macOS\"");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("sec-fetch-dest", "empty");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("sec-fetch-mode", "cors");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("sec-fetch-site", "cross-site");
                    httpClient.DefaultRequestHeaders.TryAddWithoutValidation("x-bap-key", "web-ncp");
                    // Both this timeout and cancellation of cancelAll surface as
                    // OperationCanceledException and are logged by the first catch.
                    httpClient.Timeout = TimeSpan.FromMilliseconds(Helpers.HelperClass.Timeout);
                    using (var Response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseContentRead, Helpers.HelperClass.cancelAll.Token))
                    {
                        if (Response != null)
                        {
                            // The body is read for every status code, so a non-OK response still
                            // returns its error text. The caller then parses that text as tracking
                            // JSON.
                            if ((Response.StatusCode == System.Net.HttpStatusCode.OK))
                            {
                                Response.EnsureSuccessStatusCode();
                            }

                            ret = await Response.Content.ReadAsStringAsync();
                            Response.Dispose();
                            httpClient.Dispose();
                        }
                    }

                }
            }
            catch (OperationCanceledException)
            {
                Helpers.HelperClass.Log("Sweden.Timeout: " + codigo);

            }
            catch (Exception ex)
            {

                Helpers.HelperClass.Log("Sweden.Download: " + codigo + " -> " + ex.Message);
            }

            // This stays null when an exception was caught before the body was read.
            return ret;
        }



        /// <summary>
        /// Nested classes mirror the JSON response. Their lower-case property names match the JSON
        /// keys the deserializer fills.
        /// </summary>
        public class Address
        {
            public string countryCode { get; set; }
            public string country { get; set; }
        }

        public class Consignee
        {
            public Address address { get; set; }
        }

        /// <summary>
        /// eventTime is parsed into a DateTime by the deserializer. VerificaEncomenda reads
        /// eventDescription and location from each event.
        /// </summary>
        public class Event
        {
            public DateTime eventTime { get; set; }
            public string eventCode { get; set; }
            public string status { get; set; }
            public string eventDescription { get; set; }
            public Location location { get; set; }
        }

        /// <summary>
        /// VerificaEncomenda reads only events from an item. The other members are filled when
        /// present in the JSON.
        /// </summary>
        public class Item
        {
            public string itemId { get; set; }
            public DateTime dropOffDate { get; set; }
            public string status { get; set; }
            public StatusText statusText { get; set; }
            public StatedMeasurement statedMeasurement { get; set; }
            public List<Event> events { get; set; }
            public List<object> references { get; set; }
            public string deliveryTo { get; set; }
            public string deliveryToInfo { get; set; }
            public bool deliveryImageAvailable { get; set; }
            public bool deviationImageAvailable { get; set; }
        }

        public class Location
        {
            public string locationId { get; set; }
            public string countryCode { get; set; }
            public string country { get; set; }
            public string locationType { get; set; }
        }

        /// <summary>
        /// This is the top-level wrapper. Its single property name matches the outer JSON key that
        /// holds the shipments.
        /// </summary>
        public class Root
        {
            public TrackingInformationResponse TrackingInformationResponse { get; set; }
        }

        public class Service
        {
            public string code { get; set; }
            public string name { get; set; }
        }

        public class Shipment
        {
            public string shipmentId { get; set; }
            public int assessedNumberOfItems { get; set; }
            public Service service { get; set; }
            public Consignee consignee { get; set; }
            public StatusText statusText { get; set; }
            public string status { get; set; }
            public List<Item> items { get; set; }
            public List<object> additionalServices { get; set; }
            public List<object> splitStatuses { get; set; }
            public List<object> shipmentReferences { get; set; }
            public bool consigneeMobilePhoneExists { get; set; }
            public bool consigneeEmailExists { get; set; }
        }

        /// <summary>
        /// The class has no members, so the object in the JSON is accepted but none of its values
        /// are kept.
        /// </summary>
        public class StatedMeasurement
        {
        }

        public class StatusText
        {
            public string header { get; set; }
            public string body { get; set; }
        }

        public class TrackingInformationResponse
        {
            public List<Shipment> shipments { get; set; }
        }
    }
}
