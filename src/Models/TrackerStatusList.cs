using System.Collections.Generic;

namespace RennoTo.Models.TrackerStatus
{
    /// <summary>
    /// StatusLists.json: for each status code its colour, icon and the event texts that mean it.
    /// </summary>
    public class TrackerStatusList
    {
        public List<StatusEntry> Status { get; set; }
    }

    public class StatusEntry
    {
        public int status { get; set; }
        public string color { get; set; }
        public string icon { get; set; }
        public List<string> strings { get; set; }
    }
}
