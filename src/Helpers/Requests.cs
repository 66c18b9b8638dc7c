/*
 * Request bodies serialised to JSON for the backend calls that delete a parcel, add one, and
 * change a setting.
 */
using System;

namespace RennoTo.Helpers
{
    /// <summary>
    /// Bodies of the backend calls "del", "adl" and "chg" (AppSettings, ConfigPage).
    /// </summary>
    public class DelEncReq
    {
        public int version { get; set; }
        public string upid { get; set; }
        public string codigo { get; set; }
    }

    /// <summary>
    /// A flat copy of a parcel's stored fields, so the backend can rebuild the same entry on its
    /// side.
    /// </summary>
    public class AddEncReq
    {
        public int version { get; set; }
        public string upid { get; set; }
        public string nome { get; set; }
        public string codigo { get; set; }
        public string cookie { get; set; }
        public int count { get; set; }
        public string NextCodigo { get; set; }
        public int NextType { get; set; }
        public string situacao { get; set; }
        public int status { get; set; }
        public string Tracker { get; set; }
        public int type { get; set; }
        public int OS { get; set; }
        public DateTime LastNetUpdate { get; set; }
        public bool EnabledPush { get; set; }
        public int updatestatus { get; set; }
        public bool Premium { get; set; }
        public DateTime LastMoving { get; set; }
        public bool IgnoreCorreiosCheck { get; set; }
        public int error { get; set; }
    }

    /// <summary>
    /// Carries only the user id and a single flag, which is applied to that user as a whole rather
    /// than to one parcel.
    /// </summary>
    public class ChangeEncReq
    {
        public int version { get; set; }
        public string upid { get; set; }
        public bool Enabled { get; set; }
    }
}
