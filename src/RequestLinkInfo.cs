/*
 * JSON model holding one value serialized under the key "type".
 */
using System;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Util.Store;

namespace RennoTo
{
    public class RequestLinkInfo
    {
        [Newtonsoft.Json.JsonProperty("type")]
        public string Type { get; set; }
    }
}
