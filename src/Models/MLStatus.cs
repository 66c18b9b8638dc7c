using System.Collections.Generic;

namespace RennoTo.Models
{
    /// <summary>
    /// MLStatus.json: the Portuguese text for each Mercado Livre shipment status and substatus.
    /// </summary>
    public class MLStatus
    {
        public Dictionary<string, string> status { get; set; }
        public Dictionary<string, string> substatus { get; set; }
    }
}
