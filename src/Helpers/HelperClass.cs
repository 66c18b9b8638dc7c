using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RennoTo.Services;
using RennoTo.Views;
using Xamarin.Forms;

namespace RennoTo.Helpers
{
    /// <summary>
    /// Shared helpers: log, JSON, dates, code checks, the network handlers and the ad banners.
    /// </summary>
    public static class HelperClass
    {
        public const string AppName = "Rastreador de Encomendas";
        public const string appProductId = "premium";
        public const int AppBuild = 270;
        public const int MAXDAYS = 60;
        public static int Timeout = 15000;
        public static bool OneDriveAvailable = true;
        public static CancellationTokenSource cancelAll = new CancellationTokenSource();
        public static HttpMessageHandler MyHttpHandler = new Xamarin.Android.Net.AndroidClientHandler();
        public static HttpMessageHandler MyHttpHandler2 = new Xamarin.Android.Net.AndroidClientHandler();

        [ThreadStatic]
        private static bool logging;

        /// <summary>
        /// Writes to the debug output and the app log. SetLog logs its own errors through here,
        /// so a call made while logging is dropped.
        /// </summary>
        public static void Log(string msg)
        {
            if (logging)
                return;
            logging = true;
            try
            {
                System.Diagnostics.Debug.WriteLine(msg);
                _ = AppSettings.SetLog(msg);
            }
            finally
            {
                logging = false;
            }
        }

        public static Task Sleep(int ms)
        {
            return Task.Delay(ms);
        }

        public static Task MakeNetworkHandler()
        {
            MyHttpHandler ??= new Xamarin.Android.Net.AndroidClientHandler();
            MyHttpHandler2 ??= new Xamarin.Android.Net.AndroidClientHandler();
            return Task.CompletedTask;
        }

        public static string JsonEncode(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Strings are stored raw, so a string is returned as it is; anything that fails to decode
        /// gives defaultValue.
        /// </summary>
        public static T JsonDecode<T>(string text, T defaultValue)
        {
            if (typeof(T) == typeof(string))
                return (T)(object)text;
            try
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (Exception ex)
            {
                Log("JsonDecode: " + ex.Message);
                return defaultValue;
            }
        }

        public static string CreateMD5(string input)
        {
            if (input == null)
                return string.Empty;
            using (var md5 = MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
            }
        }

        public static bool IsNumber(string text)
        {
            return !string.IsNullOrEmpty(text) && text.All(char.IsDigit);
        }

        public static bool IsChinese(string text)
        {
            return text != null && text.Any(c => c >= '\u4e00' && c <= '\u9fff');
        }

        public static bool IsCpf(string cpf)
        {
            var d = Digits(cpf);
            if (d.Length != 11 || d.Distinct().Count() == 1)
                return false;
            return CheckDigit(d, 9, 10) == d[9] && CheckDigit(d, 10, 11) == d[10];
        }

        public static bool IsCnpj(string cnpj)
        {
            var d = Digits(cnpj);
            if (d.Length != 14 || d.Distinct().Count() == 1)
                return false;
            return CheckDigit(d, 12, 9) == d[12] && CheckDigit(d, 13, 9) == d[13];
        }

        private static int[] Digits(string text)
        {
            if (text == null || text.Any(c => !char.IsDigit(c) && c != '.' && c != '-' && c != '/' && c != ' '))
                return new int[0];
            return text.Where(char.IsDigit).Select(c => c - '0').ToArray();
        }

        /// <summary>
        /// Modulo 11 check digit over the first count digits. CPF weighs them from weight down
        /// to 2; CNPJ weighs them from the right 2 to weight and starts again.
        /// </summary>
        private static int CheckDigit(int[] d, int count, int weight)
        {
            int sum = 0;
            for (int i = 0; i < count; i++)
            {
                sum += d[i] * (d.Length == 11 ? weight - i : 2 + (count - 1 - i) % 8);
            }
            int r = sum % 11;
            return r < 2 ? 0 : 11 - r;
        }

        private static readonly Regex CorreiosCode = new Regex("[A-Z]{2}[0-9]{9}[A-Z]{2}");

        public static bool CheckCorreiosCode(string code)
        {
            return code != null && Regex.IsMatch(code.Trim().ToUpper(), "^[A-Z]{2}[0-9]{9}[A-Z]{2}$");
        }

        /// <summary>
        /// The first Correios code in the text other than ownCode, or null.
        /// </summary>
        public static string FindCorreiosCode(string text, string ownCode)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            return CorreiosCode.Matches(text.ToUpper()).Select(m => m.Value).FirstOrDefault(c => c != ownCode?.ToUpper());
        }

        /// <summary>
        /// A scanned text counts as a tracking code when it is one word of six or more characters
        /// with a digit in it.
        /// </summary>
        public static bool HasCode(string text)
        {
            return !string.IsNullOrWhiteSpace(text) && text.Length >= 6 && text.Any(char.IsDigit) && !text.Contains(" ");
        }

        public static string GetLink(string text)
        {
            var m = text == null ? null : Regex.Match(text, @"https?://[^\s""'<>]+");
            return m != null && m.Success ? m.Value : null;
        }

        /// <summary>
        /// Parses the app's event dates (dd/MM/yyyy HH:mm[:ss]); throws on any other text.
        /// </summary>
        public static DateTime ConvertDateD(string date)
        {
            return DateTime.ParseExact(date.Trim(), new[] { "dd/MM/yyyy HH:mm:ss", "dd/MM/yyyy HH:mm", "dd/MM/yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }

        public static string ConvertDate(string date, string formatIn, CultureInfo culture, string formatOut)
        {
            return DateTime.ParseExact(date, formatIn, culture ?? CultureInfo.InvariantCulture).ToString(formatOut);
        }

        /// <summary>
        /// The working days between two dates, as " (N dias úteis)", or nothing under one.
        /// </summary>
        public static string GetWorkDays(DateTime from, DateTime to)
        {
            int days = 0;
            for (var d = from.Date.AddDays(1); d <= to.Date; d = d.AddDays(1))
            {
                if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday)
                    days++;
            }
            return days < 1 ? "" : days == 1 ? " (1 dia útil)" : " (" + days + " dias úteis)";
        }

        public static string GetFullVersion()
        {
            return "2.7.0";
        }

        /// <summary>
        /// Events and views are written to the log.
        /// </summary>
        public static void SendEvent(string category, string action, string label)
        {
            Log("Event: " + category + " - " + action + " - " + label);
        }

        public static void SendView(string view)
        {
            Log("View: " + view);
        }

        public static void ReloadAdMob(Grid adMob)
        {
            foreach (var ad in adMob?.Children.OfType<AdControlView>().ToList() ?? new System.Collections.Generic.List<AdControlView>())
                ad.LoadAd();
        }

        public static void DestroyAdMob(Grid adMob, bool remove = false)
        {
            if (adMob == null)
                return;
            foreach (var ad in adMob.Children.OfType<AdControlView>().ToList())
            {
                ad.Destroy();
                if (remove)
                    adMob.Children.Remove(ad);
            }
        }

        private static MasterRequest VersionRequest()
        {
            return new MasterRequest { operation = RequestOperation.VERSION, version = 16, OS = 2, upid = AppSettings.get("PushUserID", ""), PREMIUM = !AppHelper.IsTrial };
        }

        /// <summary>
        /// Asks the backend for the newest version and tells of it when it is newer than this one.
        /// </summary>
        public static async Task GetRemoteAppVersion(BasePage page)
        {
            var res = await new DownloadString().ClientDownloadWeb(JsonEncode(VersionRequest()), "ver", 6000);
            var remote = string.IsNullOrEmpty(res) ? null : JsonDecode<AppVersion>(res, null);
            if (remote != null && remote.HasUpdate && remote.build > AppBuild)
                await AppHelper.ShowDialog(page, "Nova versão", "A versão " + remote.version + " do App está disponível na loja.", "OK");
        }

        /// <summary>
        /// Reads the ad settings from the backend and keeps the banner size for AdViewRenderer.
        /// </summary>
        public static async Task<AdDefs> GetAdDefs()
        {
            var res = await new DownloadString().ClientDownloadWeb(JsonEncode(VersionRequest()), "ads", 6000);
            var defs = string.IsNullOrEmpty(res) ? null : JsonDecode<AdDefs>(res, null);
            if (defs != null)
                AppSettings.set("AdSize", defs.AdSize);
            return defs;
        }
    }
}
