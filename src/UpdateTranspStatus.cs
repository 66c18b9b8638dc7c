/*
 * A single data class holds one status record in public get/set properties. It has no
 * initializers, so strings start null, the ints start at zero and success starts false.
 */
using System;
using XF = Xamarin.Forms;
using Newtonsoft.Json;
namespace RennoTo
{
    [Serializable]
    public class UpdateTranspStatus
    {
        public int version { get; set; }
        public string upid { get; set; }
        public string codigo { get; set; }
        public string cookie { get; set; }
        public string tracker { get; set; }
        public int transportadora { get; set; }
        public int status { get; set; }
        public int updatestatus { get; set; }
        public bool success { get; set; }
    }

}
