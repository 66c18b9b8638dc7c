/*
 * JSON shape with a name and a folder value, mapped to lowercase keys.
 */
using Newtonsoft.Json;

namespace RennoTo
{
    public class CreateRootSubfolder
    {
        [JsonProperty("name")]
        public string name { get; set; }

        [JsonProperty("folder")]
        public string folder { get; set; }
    }
}
