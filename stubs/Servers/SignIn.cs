// The sign-in part of the replacement OAuth servers (Microsoft, Google, Mercado Livre): the
// authorize page grants the server's local account at once, the token endpoint exchanges the
// code or a refresh token, and each bearer token names its account. The granted tokens
// (signin.json) and the drive files of each account are kept in the state folder, which outlives
// the run, so a later run, or another phone's, finds them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace RennoTo.Servers
{
    static class SignIn
    {
        static readonly Dictionary<string, (string Account, string Redirect)> Codes = new Dictionary<string, (string, string)>();
        static readonly JsonSerializerOptions Fields = new JsonSerializerOptions { IncludeFields = true };
        static string files;

        class Granted
        {
            public Dictionary<string, (string Account, DateTime Expires)> Access { get; set; } = new Dictionary<string, (string, DateTime)>();

            public Dictionary<string, string> Refresh { get; set; } = new Dictionary<string, string>();
        }

        /// <summary>
        /// The folder the sign-in state is kept in.
        /// </summary>
        public static void Open(string folder)
        {
            files = Directory.CreateDirectory(folder).FullName;
        }

        /// <summary>
        /// The granted tokens as the state folder has them now (another server may share it).
        /// </summary>
        static Granted Tokens()
        {
            var file = Path.Combine(files, "signin.json");
            return File.Exists(file) ? JsonSerializer.Deserialize<Granted>(File.ReadAllText(file), Fields) : new Granted();
        }

        /// <summary>
        /// Sends the browser straight to the redirect with a new code for the account.
        /// </summary>
        public static (int, string) Authorize(string redirect, string account)
        {
            var code = Guid.NewGuid().ToString("N");
            Codes[code] = (account, redirect);
            return (302, redirect + "?code=" + code);
        }

        /// <summary>
        /// The token reply for a code (once, with the redirect it was given for) or a refresh
        /// token; Mercado Livre's accounts are user ids, which the reply names too.
        /// </summary>
        public static (int, string) Token(IQueryCollection form, int lifetime)
        {
            string grant = form["grant_type"], refresh = form["refresh_token"], account;
            var tokens = Tokens();
            if (grant == "authorization_code" && Codes.Remove(form["code"].ToString(), out var granted) && granted.Redirect == form["redirect_uri"])
            {
                account = granted.Account;
                refresh = Guid.NewGuid().ToString("N");
                tokens.Refresh[refresh] = account;
            }
            else if (grant != "refresh_token" || !tokens.Refresh.TryGetValue(refresh ?? "", out account))
            {
                return (400, "{\"error\":\"invalid_grant\"}");
            }
            var access = Guid.NewGuid().ToString("N");
            tokens.Access[access] = (account, DateTime.Now.AddSeconds(lifetime));
            File.WriteAllText(Path.Combine(files, "signin.json"), JsonSerializer.Serialize(tokens, Fields));
            var reply = new JsonObject { ["access_token"] = access, ["token_type"] = "Bearer", ["expires_in"] = lifetime, ["refresh_token"] = refresh };
            if (long.TryParse(account, out var userId))
            {
                reply["user_id"] = userId;
            }
            return (200, reply.ToJsonString());
        }

        /// <summary>
        /// The account of the request's bearer token, or null when it is unknown or expired.
        /// </summary>
        public static string Account(HttpRequest request)
        {
            var token = request.Headers.Authorization.ToString().Replace("Bearer ", "");
            return Tokens().Access.TryGetValue(token, out var granted) && granted.Expires > DateTime.Now ? granted.Account : null;
        }

        public static string Folder(string service, string account)
        {
            return Directory.CreateDirectory(Path.Combine(files, service, account)).FullName;
        }
    }
}
