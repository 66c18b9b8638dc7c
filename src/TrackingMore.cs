using System.Collections.Generic;
using System.Threading.Tasks;
using RennoTo.Helpers;

namespace RennoTo
{
    /// <summary>
    /// Guesses the TrackingMore carrier slug of a code from its pattern alone, with no network
    /// call: the country suffix of a UPU code (AA123456789CN), or Cainiao's LP prefix.
    /// </summary>
    public static class TrackingMore
    {
        private static readonly Dictionary<string, string> PostBySuffix = new Dictionary<string, string>
        {
            { "BR", "brazil-correios" }, { "CN", "china-post" }, { "HK", "hong-kong-post" }, { "SE", "sweden-posten" }, { "US", "usps" }
        };

        /// <summary>
        /// With strict set only UPU codes are answered. Returns null when nothing is known.
        /// </summary>
        public static Task<string> GetCarrierOffline(string codigo, bool strict = false)
        {
            string slug = null;
            var code = codigo?.Trim().ToUpper();
            if (HelperClass.CheckCorreiosCode(code))
                PostBySuffix.TryGetValue(code.Substring(code.Length - 2), out slug);
            else if (!strict && code != null && code.StartsWith("LP") && code.Length > 10)
                slug = "cainiao";
            return Task.FromResult(slug);
        }
    }
}
