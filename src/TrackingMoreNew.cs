/*
 * Looks up international parcels through the TrackingMore v3 REST endpoints and copies the result
 * into a TrackerViewObject. VerificaEncomenda drives the flow. It checks the code, reads it with
 * Download, and registers it with Register when the reply says no data. It then waits and reads
 * again, and passes the JSON to FormatObj, which fills the event list, courier, follow-on code and
 * next refresh time. FindTracker uses DownloadTracker to ask the service which courier a code
 * belongs to. All requests share one static HttpClient built by the first constructor call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http.Headers;
using System.Net;
using Xamarin.Forms;
using System.Threading;
using Newtonsoft.Json;

namespace RennoTo
{
    /// <summary>
    /// Plugin exposed through ILPlugin under Constants.INTERNACIONAL; callers must construct an
    /// instance before any network method runs, because that is where the shared client is created.
    /// </summary>
    public class TrackingMoreNew : ILPlugin
    {
        public int Id => Constants.INTERNACIONAL;
        public string Name => "Internacional";
        public string Info => "Rastreio internacional via TrackingMore";

        /// <summary>
        /// Static, so every instance shares the headers and the timeout set once in the
        /// constructor. It is built over HelperClass.MyHttpHandler2 with disposeHandler false, so
        /// disposing this client would not dispose that handler.
        /// </summary>
        static HttpClient httpClient;
        /// <summary>
        /// Sent in the Tracking-Api-Key header on every request made through httpClient.
        /// </summary>
        private const string ApiKey = "YOUR_TRACKINGMORE_API_KEY";
        /// <summary>
        /// Root of the v3 tracking endpoints; Download appends /get, Register /create and
        /// DownloadTracker /detect.
        /// </summary>
        private const string baseurl = "https://api.trackingmore.com/v3/trackings";


        /// <summary>
        /// Configures the shared client only when none exists yet; later instances reuse the first
        /// one's headers and timeout unchanged.
        /// </summary>
        public TrackingMoreNew()
        {
            if (httpClient == null)
            {
                httpClient = new HttpClient(Helpers.HelperClass.MyHttpHandler2, false);
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "application/json");
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Accept-Language", "pt-BR;q=1");
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Content-Type", "application/json");
                // Default headers apply to every GET and POST below, so the key and the JSON
                // Accept header never need to be set per request.
                httpClient.DefaultRequestHeaders.TryAddWithoutValidation("Tracking-Api-Key", ApiKey);
                // 14000 ms is 14 seconds; when a request runs longer, HttpClient throws
                // TaskCanceledException, an OperationCanceledException, which each network method
                // catches and logs as a timeout.
                httpClient.Timeout = TimeSpan.FromMilliseconds(14000);
            }
        }

        /// <summary>
        /// Returns the courier_code of the first courier the detect endpoint lists for codigo. It
        /// returns null when the request fails, the body is empty, the JSON code is not 200 or the
        /// list is empty. For example, a body with code 200 and data [{courier_code:"cainiao"}]
        /// yields "cainiao".
        /// </summary>
        public async Task<string> FindTracker(string codigo)
        {
            Helpers.HelperClass.Log("TrackingMore Code Search: " + codigo);

            var dados = await DownloadTracker(codigo);

            if (!String.IsNullOrEmpty(dados))
            {
                // A new RootFind is passed as JsonDecode's fallback; the result is still
                // null-checked below before any field is read.
                var n = Helpers.HelperClass.JsonDecode<RootFind>(dados, new RootFind());
                if (n != null && n.code == 200 && n.data != null && n.data.Count > 0)
                {
                    Helpers.HelperClass.Log("TrackingMore Code Found: " + codigo + " -> " + n.data[0].courier_code + " (" + n.data[0].courier_name + ")");
                    return n.data[0].courier_code;
                }
            }

            return null;
        }

        /// <summary>
        /// Refreshes one tracked item and returns its updatestatus. That is 3 for a rejected code,
        /// 2 when a background run finds the code unregistered and cannot register it, and 1 after
        /// FormatObj finds events. Otherwise it is whatever the empty-package path leaves, or the
        /// interim 10. Exceptions are logged, and the current updatestatus is returned instead of
        /// being rethrown.
        /// </summary>
        public async Task<int> VerificaEncomenda(TrackerViewObject toall, Boolean isBGAgent = false)
        {
            try
            {
                //valida codigo
                if (toall == null || String.IsNullOrEmpty(toall.codigo) || !toall.codigo.Any(char.IsDigit) || toall.codigo.Length < 6 || toall.codigo.StartsWith("BR", StringComparison.OrdinalIgnoreCase) || Helpers.HelperClass.IsNumber(toall.codigo))
                {
                    // Rejected codes are null or empty, have no digit, are shorter than 6
                    // characters, start with BR in any case, or are numbers per IsNumber. For
                    // example, "AB12" fails on length and "BR123456789XX" fails on the prefix.
                    Helpers.HelperClass.Log("TrackingMore Code Error: " + toall.codigo);
                    toall.updatestatus = 3; return toall.updatestatus;
                }

                //busca no cache
                toall.updatestatus = 10;
                // Status 10 is set before this first read, so an exception or early exit from here
                // on reports 10 unless a later step changes it. A body containing "no data
                // returned" is taken to mean the code is not registered yet.
                var dados = await Download(toall.codigo);

                // se nao esta cadatrado registra
                if (dados != null && dados.Contains("no data returned", StringComparison.OrdinalIgnoreCase))
                {
                    // Register returns null when it skipped or failed. Only background runs stop
                    // here with status 2; a foreground run still waits and reads again even after
                    // a failed registration.
                    if (await Register(toall, isBGAgent) == null && isBGAgent)
                    {
                        Helpers.HelperClass.Log("TrackingMore Not Found #1: " + toall.codigo);
                        toall.updatestatus = 2; return toall.updatestatus;
                    }

                    //espera atualizar e consulta novamente
                    await Helpers.HelperClass.Sleep(2500);
                    // Second read of the same code after a 2500 ms pause that follows the create
                    // call.
                    Helpers.HelperClass.Log("TrackingMore Data Get #1: " + toall.codigo);
                    dados = await Download(toall.codigo);

                }

                // Bodies under 20 characters are handled like no response. The item is given the
                // empty package, passing !isBGAgent as loadEmptyPackage's flag, and the status
                // loadEmptyPackage sets is returned.
                if (String.IsNullOrEmpty(dados) || dados.Length < 20)
                {
                    toall.cookie = "TRACKINGMORE";
                    new FormatObject().loadEmptyPackage(toall, !isBGAgent);
                    Helpers.HelperClass.Log("TrackingMore Error: " + toall.codigo + " -> " + dados);
                    return toall.updatestatus;
                }

                // The match is on the literal JSON text, so pending or notfound with no space
                // after the colon. Such a code is known to the service but has no events. It gets
                // the empty package, a next refresh 40 to 89 minutes ahead (Random.Next excludes
                // its upper bound), and a tracking page link built from code and courier.
                if (dados != null && (dados.Contains("delivery_status\":\"pending", StringComparison.OrdinalIgnoreCase) || dados.Contains("delivery_status\":\"notfound", StringComparison.OrdinalIgnoreCase)))
                {
                    toall.cookie = "TRACKINGMORE";
                    new FormatObject().loadEmptyPackage(toall, true);
                    toall.LastNetUpdate = DateTime.Now.AddMinutes(new Random().Next(40, 90));
                    toall.url = "https://www.trackingmore.com/track/pt/" + toall.codigo + "?express=" + toall.Tracker;
                    Helpers.HelperClass.Log("TrackingMore Found: " + toall.cookie + " -> " + toall.codigo + " -> " + toall.NextCodigo + " -> " + toall.Tracker + " -> " + toall.premium);
                    return toall.updatestatus;
                }


                toall.cookie = "TRACKINGMORE";
                // FormatObj edits toall itself and always returns that same instance, so Update
                // receives the object it is called on.
                toall.Update(FormatObj(dados, toall, true));

                Helpers.HelperClass.Log("TrackingMore Not Found #2: " + toall.cookie + " -> " + toall.codigo + " -> " + toall.NextCodigo + " -> " + toall.Tracker + " -> " + toall.premium);

            }
            catch (Exception e)
            {
                Helpers.HelperClass.Log("TrackingMoreNew Exception: " + e.Message + " -> " + toall.codigo + " -> " + e.StackTrace);
            }
            return toall.updatestatus;
        }

        /// <summary>
        /// Turns a TrackingMore JSON body into StatusObject entries and updates toall in place,
        /// always returning the same instance. A body starting exactly with {"code" is read as
        /// Root, whose data is a list of trackings. Any other body is read as Root2, whose data is
        /// a single tracking. On an exception the body and error are logged, and toall is returned
        /// with whatever fields were already changed.
        /// </summary>
        public TrackerViewObject FormatObj(string dados, TrackerViewObject toall, bool isBgAgent)
        {
            var hasChineseText = false;
            var listaObj = new List<StatusObject>();

            try
            {
                // The prefix test is literal, so leading whitespace or a different first key sends
                // the body to the Root2 branch.
                if (dados.StartsWith("{\"code\""))
                {
                    var root = Helpers.HelperClass.JsonDecode<Root>(dados, new Root());
                    if (root != null && root.data != null && root.data.Any())
                    {
                        foreach (var data in root.data)
                        {
                            // A differing courier replaces toall.Tracker; if the old courier was
                            // cainiao and type was AME, type becomes CHN first. When data holds
                            // several trackings, the last one's courier is the one kept.
                            if (toall.Tracker != data.courier_code)
                            {
                                Helpers.HelperClass.Log("TrackingMore Change Courier #2: " + toall.Tracker + " -> " + data.courier_code + " -> " + toall.codigo);
                                if (toall.type == (int)Helpers.Tipo.AME && toall.Tracker == "cainiao") toall.type = (int)Helpers.Tipo.CHN;
                                toall.Tracker = data.courier_code;
                            }
                            // NextCodigo is filled only while still empty, so a value found
                            // earlier is never overwritten; FindCorreiosCode gets the candidate
                            // plus the item's own code.
                            if (String.IsNullOrEmpty(toall.NextCodigo) && !String.IsNullOrEmpty(data.destination_track_number))
                            {
                                toall.NextCodigo = Helpers.HelperClass.FindCorreiosCode(data.destination_track_number, toall.codigo);
                            }

                            if (data.destination_info != null && data.destination_info.trackinfo != null)
                            {

                                // In this branch destination events are appended first. Each
                                // checkpoint_date is reformatted from yyyy-MM-dd HH:mm:ss to
                                // dd/MM/yyyy HH:mm.
                                foreach (var dest in data.destination_info.trackinfo)
                                {
                                    var title = dest.tracking_detail;
                                    var dateS = Helpers.HelperClass.ConvertDate(dest.checkpoint_date, "yyyy-MM-dd HH:mm:ss", null, "dd/MM/yyyy HH:mm");
                                    var detail = dest.location;
                                    var o = new StatusObject(title, dateS, detail);
                                    listaObj.Add(o);

                                    if (!hasChineseText && title != null && Helpers.HelperClass.IsChinese(title))
                                        hasChineseText = true;

                                    // While NextCodigo is empty, each event title is scanned, and
                                    // the first non-null FindCorreiosCode result is kept for all
                                    // later events.
                                    if (String.IsNullOrEmpty(toall.NextCodigo))
                                    {
                                        var fcode = Helpers.HelperClass.FindCorreiosCode(title, toall.codigo);
                                        if (fcode != null)
                                            toall.NextCodigo = fcode;
                                    }
                                }
                            }

                            // Origin events follow the destination ones here, the opposite order
                            // from the Root2 branch below.
                            if (data.origin_info != null && data.origin_info.trackinfo != null)
                            {

                                foreach (var orig in data.origin_info.trackinfo)
                                {
                                    var title = orig.tracking_detail;
                                    var dateS = Helpers.HelperClass.ConvertDate(orig.checkpoint_date, "yyyy-MM-dd HH:mm:ss", null, "dd/MM/yyyy HH:mm");
                                    var detail = orig.location;
                                    var o = new StatusObject(title, dateS, detail);
                                    listaObj.Add(o);

                                    if (!hasChineseText && title != null && Helpers.HelperClass.IsChinese(title))
                                        hasChineseText = true;

                                    if (String.IsNullOrEmpty(toall.NextCodigo))
                                    {
                                        var fcode = Helpers.HelperClass.FindCorreiosCode(title, toall.codigo);
                                        if (fcode != null)
                                            toall.NextCodigo = fcode;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A Root body with null or empty data leaves listaObj empty, so the item
                        // falls through to the empty-package path after this log.
                        Helpers.HelperClass.Log("TrackingMore error: " + dados);
                    }
                }
                else
                {
                    // A Root2 body is used only when data has a trackinfo list on the origin side,
                    // the destination side or both.
                    var root2 = Helpers.HelperClass.JsonDecode<Root2>(dados, new Root2());
                    if (root2 != null && root2.data != null && (root2.data.origin_info != null && root2.data.origin_info.trackinfo != null || root2.data.destination_info != null && root2.data.destination_info.trackinfo != null))
                    {
                        if (toall.Tracker != root2.data.courier_code)
                        {
                            Helpers.HelperClass.Log("TrackingMore Change Courier #1: " + toall.Tracker + " -> " + root2.data.courier_code + " -> " + toall.codigo);
                            if (toall.type == (int)Helpers.Tipo.AME && toall.Tracker == "cainiao") toall.type = (int)Helpers.Tipo.CHN;
                            toall.Tracker = root2.data.courier_code;
                        }
                        if (String.IsNullOrEmpty(toall.NextCodigo) && !String.IsNullOrEmpty(root2.data.destination_track_number))
                        {
                            // Same rule as the Root branch: the destination number is used only
                            // when NextCodigo is still empty.
                            toall.NextCodigo = Helpers.HelperClass.FindCorreiosCode(root2.data.destination_track_number, toall.codigo);
                        }


                        // The ?? empty list lets either side be absent. Origin events come first
                        // here and prefer the alternate Date, StatusDescription and Details fields
                        // when non-empty. Date is taken as-is, while checkpoint_date is
                        // reformatted.
                        foreach (var orig in root2.data.origin_info?.trackinfo ?? new List<Trackinfo>())
                        {
                            var title = (!String.IsNullOrEmpty(orig.StatusDescription) ? orig.StatusDescription : orig.tracking_detail);
                            var dateS = (!String.IsNullOrEmpty(orig.Date) ? orig.Date : Helpers.HelperClass.ConvertDate(orig.checkpoint_date, "yyyy-MM-dd HH:mm:ss", null, "dd/MM/yyyy HH:mm"));
                            var detail = (!String.IsNullOrEmpty(orig.Details) ? orig.Details : orig.location);
                            var o = new StatusObject(title, dateS, detail);
                            listaObj.Add(o);

                            if (!hasChineseText && title != null && Helpers.HelperClass.IsChinese(title))
                                hasChineseText = true;

                            if (String.IsNullOrEmpty(toall.NextCodigo))
                            {
                                var fcode = Helpers.HelperClass.FindCorreiosCode(title, toall.codigo);
                                if (fcode != null)
                                    toall.NextCodigo = fcode;
                            }
                        }


                        // Destination events use only the checkpoint fields, with the same date
                        // reformatting and NextCodigo scan as origin events.
                        foreach (var dest in root2.data.destination_info?.trackinfo ?? new List<Trackinfo>())
                        {
                            var title = dest.tracking_detail;
                            var dateS = Helpers.HelperClass.ConvertDate(dest.checkpoint_date, "yyyy-MM-dd HH:mm:ss", null, "dd/MM/yyyy HH:mm");
                            var detail = dest.location;
                            var o = new StatusObject(title, dateS, detail);
                            listaObj.Add(o);

                            if (!hasChineseText && title != null && Helpers.HelperClass.IsChinese(title))
                                hasChineseText = true;

                            if (String.IsNullOrEmpty(toall.NextCodigo))
                            {
                                var fcode = Helpers.HelperClass.FindCorreiosCode(title, toall.codigo);
                                if (fcode != null)
                                    toall.NextCodigo = fcode;
                            }
                        }
                    }
                }

                //salva objeto
                if (listaObj.Any())
                {
                    // Events replace toall.objetos only when at least one was parsed, so an empty
                    // parse keeps the previous list.
                    toall.objetos = listaObj;

                    // Next refresh is set 30 to 44 minutes ahead, sooner than the 40 to 89 minutes
                    // used for pending codes.
                    toall.LastNetUpdate = DateTime.Now.AddMinutes(new Random().Next(30, 45));

                    // After this, a cainiao courier forces type AME, overriding the CHN switch
                    // made above. A description that is empty or begins with "Via " becomes "Via
                    // TrackingMore", while any other description is kept.
                    toall.cookie = "TRACKINGMORE";

                    //recupera tipo certo do pacote
                    if (toall.Tracker == "cainiao")
                        toall.type = (int)Helpers.Tipo.AME;

                    // define descricao
                    if (String.IsNullOrEmpty(toall.Descricao) || toall.Descricao.StartsWith("Via ", StringComparison.OrdinalIgnoreCase))
                        toall.Descricao = "Via TrackingMore";

                    // Status 1 is set only on this path, where events were found.
                    toall.updatestatus = 1;
                    toall.url = "https://www.trackingmore.com/track/pt/" + toall.codigo + "?express=" + toall.Tracker;
                    Helpers.HelperClass.Log("TrackingMore OK: " + toall.codigo + " -> " + toall.NextCodigo);
                }
                else
                {
                    toall.cookie = "TRACKINGMORE";
                    // No events parsed: empty package, with the flag set to the inverse of
                    // isBgAgent, as in VerificaEncomenda.
                    new FormatObject().loadEmptyPackage(toall, !isBgAgent);
                    Helpers.HelperClass.Log("TrackingMore Error: " + dados);
                }
            }
            catch (Exception e)
            {
                Helpers.HelperClass.Log("TrackingMore FormatObj Exception: " + dados + " -> " + e.Message + " -> " + e.StackTrace);
            }

            return toall;
        }



        /// <summary>
        /// GETs the stored tracking for one code and returns the raw body. The code is URL-escaped,
        /// and null becomes an empty string. On timeout, cancellation through
        /// HelperClass.cancelAll.Token or any other exception it logs and returns null. A response
        /// with a non-200 status still has its body read and returned.
        /// </summary>
        public async Task<string> Download(string codigo)
        {
            string ret = null;

            try
            {
                var url = baseurl + "/get?tracking_numbers=" + Uri.EscapeDataString(codigo ?? string.Empty);
                using (var response = await httpClient.GetAsync(url, Helpers.HelperClass.cancelAll.Token))
                {
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                            response.EnsureSuccessStatusCode();

                        // Bytes are decoded as UTF-8 explicitly, whatever charset the response
                        // declares.
                        var _data = await response.Content.ReadAsByteArrayAsync();
                        ret = System.Text.Encoding.GetEncoding("utf-8").GetString(_data, 0, _data.Length);

                    }
                }
            }
            catch (OperationCanceledException)
            {
                Helpers.HelperClass.Log("TrackingMore.Timeout: " + codigo);
            }
            catch (Exception e)
            {
                Helpers.HelperClass.Log("TrackingMore: " + codigo + " -> " + e.Message);
            }
            return ret;
        }

        /// <summary>
        /// Creates the tracking on the service through POST /create and returns the raw response,
        /// or null when skipped or failed. Nothing is sent in background runs, when Tracker is
        /// empty or contains NOTFOUND in any case, or when upid is empty or shorter than 7
        /// characters. The register-error log is written only for foreground runs.
        /// </summary>
        public async Task<string> Register(TrackerViewObject toall, Boolean isBgAgent)
        {
            string ret = null;

            try
            {
                //esta em ignore ou esta tentando cadastrar rastremento manual
                if (String.IsNullOrEmpty(toall.Tracker) || isBgAgent || toall.Tracker.Contains("NOTFOUND", StringComparison.OrdinalIgnoreCase) || String.IsNullOrEmpty(toall.upid) || toall.upid.Length < 7)
                {
                    if (!isBgAgent)
                        Helpers.HelperClass.Log("TrackingMore Register error: " + toall.codigo + " -> " + toall.nome + " -> " + toall.Tracker + " -> " + toall.upid);
                    return null;
                }

                // atualiza o valor de courier
                toall.Tracker = (toall.Tracker.Contains("\"") ? toall.Tracker.Replace("\"", string.Empty) : toall.Tracker);

                // Before this test, double quotes are stripped from Tracker, and that cleaned
                // value stays on toall even when no request follows. Codes ending in SE are never
                // sent and give null.
                if (!toall.codigo.EndsWith("SE", StringComparison.OrdinalIgnoreCase))
                {
                    Helpers.HelperClass.Log("Add New TrackingMore Code: " + toall.codigo + " -> " + toall.Tracker + " -> " + isBgAgent.ToString());
                    // The body is a one-element JSON array carrying the code, the courier, upid as
                    // title, lang "pt", and nome as note (an empty string when nome is null).
                    var body = JsonConvert.SerializeObject(new[] { new { tracking_number = toall.codigo, courier_code = toall.Tracker, title = toall.upid, lang = "pt", note = toall.nome ?? string.Empty } });
                    var content = new StringContent(body, Encoding.UTF8, "application/json");
                    var url = baseurl + "/create";
                    using (var response = await httpClient.PostAsync(url, content, Helpers.HelperClass.cancelAll.Token))
                    {
                        if (response != null)
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                                response.EnsureSuccessStatusCode();

                            var _data = await response.Content.ReadAsByteArrayAsync();
                            ret = System.Text.Encoding.GetEncoding("utf-8").GetString(_data, 0, _data.Length);

                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                Helpers.HelperClass.Log("TrackingMoreNew.Timeout: " + toall.codigo);
            }
            catch (Exception e)
            {
                Helpers.HelperClass.Log("TrackingMoreNew Exception: " + toall.codigo + " -> " + e.Message);

            }

            return ret;

        }


        /// <summary>
        /// POSTs {tracking_number} to /detect and returns the raw UTF-8 body for FindTracker to
        /// parse. A null code is sent as an empty string. Timeouts and other exceptions are logged
        /// and give null.
        /// </summary>
        public async Task<string> DownloadTracker(string codigo)
        {
            string ret = null;

            try
            {
                var url = baseurl + "/detect";
                var content = new StringContent(JsonConvert.SerializeObject(new { tracking_number = codigo ?? string.Empty }), Encoding.UTF8, "application/json");
                using (var response = await httpClient.PostAsync(url, content, Helpers.HelperClass.cancelAll.Token))
                {
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                            response.EnsureSuccessStatusCode();

                        var _data = await response.Content.ReadAsByteArrayAsync();
                        ret = System.Text.Encoding.GetEncoding("utf-8").GetString(_data, 0, _data.Length);

                    }
                }
            }
            catch (OperationCanceledException)
            {
                Helpers.HelperClass.Log("TrackingMore.Timeout: " + codigo);
            }
            catch (Exception e)
            {
                Helpers.HelperClass.Log("TrackingMore: " + codigo + " -> " + e.Message);
            }
            return ret;
        }

        #region Models
        /// <summary>
        /// Meta block of a Root2 body; FormatObj does not read any of its fields.
        /// </summary>
        public class Meta
        {
            public int code { get; set; }
            public string type { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// Shared by origin_info and destination_info; FormatObj reads only trackinfo.
        /// </summary>
        public class OriginInfo
        {
            public string carrier_code { get; set; }
            public List<Trackinfo> trackinfo { get; set; }
        }

        /// <summary>
        /// Single-tracking reply, used when the body does not start with {"code".
        /// </summary>
        public class Root2
        {
            public Meta meta { get; set; }
            public Datum data { get; set; }
        }

        /// <summary>
        /// One checkpoint. FormatObj reads checkpoint_date, tracking_detail and location, and for
        /// Root2 origin events also Date, StatusDescription and Details.
        /// </summary>
        public class Trackinfo
        {
            public string Date { get; set; }
            public string StatusDescription { get; set; }
            public string Details { get; set; }
            public string checkpoint_status { get; set; }
            public string substatus { get; set; }
            public string ItemNode { get; set; }
            public string checkpoint_date { get; set; }
            public string tracking_detail { get; set; }
            public string location { get; set; }
            public string checkpoint_delivery_status { get; set; }
            public string checkpoint_delivery_substatus { get; set; }
        }

        /// <summary>
        /// One tracking. FormatObj uses courier_code, destination_track_number, origin_info and
        /// destination_info.
        /// </summary>
        public class Datum
        {
            public string id { get; set; }
            public string tracking_number { get; set; }
            public string courier_code { get; set; }
            public string delivery_status { get; set; }
            public bool archived { get; set; }
            public bool updating { get; set; }
            public DateTime? created_at { get; set; }
            public DateTime? update_date { get; set; }
            public string title { get; set; }
            public string destination { get; set; }
            public string original { get; set; }
            public string substatus { get; set; }
            public string latest_event { get; set; }
            public DateTime? lastest_checkpoint_time { get; set; }
            public OriginInfo origin_info { get; set; }
            public OriginInfo destination_info { get; set; }
            public string destination_track_number { get; set; }
            public string exchangeNumber { get; set; }
        }

        /// <summary>
        /// List-shaped reply; FormatObj loops over every Datum in data.
        /// </summary>
        public class Root
        {
            public int code { get; set; }
            public string message { get; set; }
            public List<Datum> data { get; set; }
        }

        /// <summary>
        /// One detected courier; FindTracker returns courier_code and logs courier_name.
        /// </summary>
        public class FindResult
        {
            public string courier_name { get; set; }
            public string courier_code { get; set; }
        }

        /// <summary>
        /// Detect reply; FindTracker requires code 200 and at least one entry in data before
        /// reading data[0].
        /// </summary>
        public class RootFind
        {
            public int code { get; set; }
            public string message { get; set; }
            public List<FindResult> data { get; set; }
        }
        #endregion
    }
}
