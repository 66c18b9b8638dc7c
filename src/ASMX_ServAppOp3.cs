/*
 * These are plain data classes with public get/set properties and no logic beyond one copy method.
 * MasterRequest bundles shared settings with a list of EncDataReq items, and SearchRequest carries
 * a search string. TransportadoraObjV3, SearchReply, AppVersion and AdDefs hold further values.
 * RequestOperation lists named integer codes, but both operation fields are plain int, so any
 * integer compiles there. Under Newtonsoft's default settings each property name, with its exact
 * casing, becomes the JSON key, so renaming a property changes the serialized form.
 */
using System;
using XF = Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
namespace RennoTo
{
    [Serializable]
    public class EncDataReq
    {
        public int version {get; set;}
        public string nome {get; set;}
        public string codigo {get; set;}
        public int tipo {get; set;}
        public string cookie {get; set;}
        public string Tracker {get; set;}
        public string NextCodigo {get; set;}
        public int NextType {get; set;}
        public string url {get; set;}
        public string upid {get; set;}
        public string laststatus {get; set;}
        public int OS {get; set;}
        public int updatestatus {get; set;}
        public bool IgnoreCorreiosCheck {get; set;}
        /// <summary>
        /// No initializer is given, so if this is never set it holds DateTime.MinValue, the default
        /// for DateTime.
        /// </summary>
        public DateTime LastNetUpdate {get; set;}
    }
    [Serializable]
    public class MasterRequest
    {
        public int version {get; set;}
        public int operation {get; set;}
        public long ts {get;set;}
        public string upid {get;set;}
        public bool PREMIUM {get; set;}
        public bool IgnoreCorreiosCheck { get; set; }
        public int OS { get; set; }
        /// <summary>
        /// This list is not initialized, so it is null until the caller assigns one.
        /// </summary>
        public List<EncDataReq> encdatareq {get;set;}
    }
    [Serializable]
    public class SearchRequest
    {
        public int version {get; set;}
        public int operation {get; set;}
        public bool Premium { get; set; }
        public string search { get; set; }
    }

    /// <summary>
    /// The codes are not contiguous (0 to 3, then 16, 50 and 100), so they cannot be treated as a
    /// dense range or used as array indexes.
    /// </summary>
    public class RequestOperation
    {
        public const int GETPLUGINS = 0;
        public const int UPDATE = 1;
        public const int GETURL = 2;
        public const int ADD = 3;
        public const int UPDATEVIANETBASE = 50;
        public const int CLEARPUSH = 100;
        public const int VERSION = 16;
    }
    public class AppVersion
    {
        public int build {get;set;}
        public string version {get;set;}
        public bool HasUpdate {get;set;}
    }
    public class AdDefs
    {
        public int AdSize { get; set; }
        public bool DestroyOnHide { get; set; }
        public int RefreshTimer { get; set; }
        public bool FinishOnBack { get; set; }
    }
    [Serializable]
    public class TransportadoraObjV3
    {
        public string Nome { get; set; }
        public string Ask { get; set; }
        public string Ask2 { get; set; }
        public string Ask3 { get; set; }
        public string AskFormat { get; set; }
        public string Ask2Format { get; set; }
        public string Ask3Format { get; set; }
        public string Icon { get; set; }
        public string Info { get; set; }
        public string Cookie { get; set; }
        public string CKWID { get; set; }
        public string TRWID { get; set; }
        public string CDWID { get; set; }
        public int Id { get; set; }
        public bool Enabled { get; set; }
        public bool Force { get; set; }
        public bool PREMIUMONLY {get;set;}
        public int MINVER {get;set;}
        public int MAXVER {get;set;}
        public int VERSION {get;set;}
        public bool CanTranslate { get; set; }
        /// <summary>
        /// This is unsigned, so it cannot hold a negative value.
        /// </summary>
        public uint SUCCESS { get; set; }
        public bool UpdateLocalOnly {get;set;}
        /// <summary>
        /// Builds a new object by assigning all 23 properties one by one. Assignment replaces a
        /// string reference, so changing a string on one object later never changes the other. Any
        /// property added to the class must also be added here, or the copy will carry that
        /// property's default value.
        /// </summary>
        internal TransportadoraObjV3 clone()
        {
            return new TransportadoraObjV3 {
                Nome = this.Nome, Ask = this.Ask, Ask2 = this.Ask2, Ask3 = this.Ask3, AskFormat = this.AskFormat,
                Ask2Format = this.Ask2Format, Ask3Format = this.Ask3Format, Icon = this.Icon, Info = this.Info,
                Cookie = this.Cookie, CKWID = this.CKWID, TRWID = this.TRWID, CDWID = this.CDWID,
                Id = this.Id, Enabled = this.Enabled, Force = this.Force, PREMIUMONLY = this.PREMIUMONLY,
                MINVER = this.MINVER, MAXVER = this.MAXVER, VERSION = this.VERSION, CanTranslate = this.CanTranslate,
                SUCCESS = this.SUCCESS, UpdateLocalOnly = this.UpdateLocalOnly
            };
        }
    }
    [Serializable]
    public class SearchReply
    {
        public int Id { get; set; }
        public string Nome { get; set; }
        public string Tracker { get; set; }
        public string Cookie { get; set; }
        public string Icon { get; set; }
        /// <summary>
        /// This has the same unsigned type as TransportadoraObjV3.SUCCESS, so a value can move
        /// between the two without a cast.
        /// </summary>
        public uint Success { get; set; }
        public bool PremiumOnly { get; set; }
        public int version { get; set; }
        public bool IsLocal { get; set; }
        public bool Enabled { get; set; }
        public bool UpdateLocalOnly { get; set; }
    }
}
