// The sign-in part of the replacement OAuth servers (Microsoft, Google, Mercado Livre): the
// authorize page grants the server's local account at once, the token endpoint exchanges the
// code or a refresh token, and each bearer token names its account. Drive files are kept per
// account in a temp folder of this server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http;

namespace RennoTo.Servers
{
    static class SignIn
    {
        static readonly Dictionary<string, (string Account, string Redirect)> Codes = new Dictionary<string, (string, string)>();
        static readonly Dictionary<string, (string Account, DateTime Expires)> Access = new Dictionary<string, (string, DateTime)>();
        static readonly Dictionary<string, string> Refresh = new Dictionary<string, string>();
        static readonly string Files = Directory.CreateTempSubdirectory("rennoto-drives").FullName;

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
            if (grant == "authorization_code" && Codes.Remove(form["code"].ToString(), out var granted) && granted.Redirect == form["redirect_uri"])
            {
                account = granted.Account;
                refresh = Guid.NewGuid().ToString("N");
                Refresh[refresh] = account;
            }
            else if (grant != "refresh_token" || !Refresh.TryGetValue(refresh ?? "", out account))
            {
                return (400, "{\"error\":\"invalid_grant\"}");
            }
            var access = Guid.NewGuid().ToString("N");
            Access[access] = (account, DateTime.Now.AddSeconds(lifetime));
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
            return Access.TryGetValue(token, out var granted) && granted.Expires > DateTime.Now ? granted.Account : null;
        }

        public static string Folder(string service, string account)
        {
            return Directory.CreateDirectory(Path.Combine(Files, service, account)).FullName;
        }
    }
}
