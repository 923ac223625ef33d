// Stand-in for the services' sign-in pages that the device's browser shows (www.dropbox.com/oauth2/authorize,
// login.microsoftonline.com/.../authorize, www.strava.com/oauth/..., ...). The user signs in or refuses on the
// device; a sign-in issues a one-time code (or, where the page asks for response_type=token, an access token)
// for the page's service, and the page sends the redirect that the request named, with its state. The
// services' token endpoints redeem the codes here; the tokens issued are kept in the device's data folder
// (signin.json), so a service can refuse a token it never issued.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace Xamarin.Android.Net
{
    public static class SignIn
    {
        private sealed class Issued
        {
            public Dictionary<string, string> Codes { get; set; } = new Dictionary<string, string>();
            public Dictionary<string, string> Tokens { get; set; } = new Dictionary<string, string>();
        }

        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(global::Android.Host.DataDirectory, "signin.json");

        private static T Update<T>(Func<Issued, T> change)
        {
            lock (Gate)
            {
                var issued = File.Exists(FilePath) ? JsonSerializer.Deserialize<Issued>(File.ReadAllText(FilePath)) : new Issued();
                var result = change(issued);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(issued));
                return result;
            }
        }

        /// <summary>Whether the uri is a sign-in page: it names where to send the user back.</summary>
        public static bool IsPage(global::Android.Net.Uri page) =>
            page?.Scheme == "https" && (page.GetQueryParameter("redirect_uri") ?? page.GetQueryParameter("redirect_url")) != null;

        /// <summary>
        /// The user's answer on the page: the redirect with a new code or token for the page's host (its
        /// service), or with error=access_denied. A redirect to a web address is followed through the device's
        /// network to where that server sends the user.
        /// </summary>
        public static global::Android.Net.Uri Answer(global::Android.Net.Uri page, bool approve)
        {
            var redirect = page.GetQueryParameter("redirect_uri") ?? page.GetQueryParameter("redirect_url");
            var state = page.GetQueryParameter("state");
            var implicitGrant = page.GetQueryParameter("response_type") == "token";
            var answer = new List<string>();
            if (!approve)
            {
                answer.Add("error=access_denied");
            }
            else if (implicitGrant)
            {
                var seconds = page.GetQueryParameter("expires_in") ?? "3600";
                answer.Add("access_token=" + IssueToken(page.Host));
                answer.Add("token_type=Bearer&expires_in=" + seconds + "&data_access_expiration_time=" + DateTimeOffset.UtcNow.AddDays(90).ToUnixTimeSeconds());
            }
            else
            {
                var code = Guid.NewGuid().ToString("N");
                Update(issued => issued.Codes[code] = page.Host);
                answer.Add("code=" + code);
            }
            // The scope granted, which some services (Strava, Google) also send with a code.
            if (approve && page.GetQueryParameter("scope") is string scope)
            {
                answer.Add("scope=" + Uri.EscapeDataString(scope));
            }
            if (state != null)
            {
                answer.Add("state=" + Uri.EscapeDataString(state));
            }
            var target = redirect + (implicitGrant && approve ? "#" : redirect.Contains('?') ? "&" : "?") + string.Join("&", answer);
            if (target.StartsWith("https://"))
            {
                using var response = new HttpClient(new AndroidMessageHandler()).GetAsync(target).Result;
                target = response.Headers.Location?.ToString() ?? throw new InvalidOperationException(target + " sent the user nowhere");
            }
            return global::Android.Net.Uri.Parse(target);
        }

        /// <summary>Redeems a code issued for the service, once; false for any other code.</summary>
        public static bool Redeem(string service, string code) =>
            code != null && Update(issued => issued.Codes.TryGetValue(code, out var s) && s == service && issued.Codes.Remove(code));

        /// <summary>A new access token of the service.</summary>
        public static string IssueToken(string service)
        {
            var token = Guid.NewGuid().ToString("N");
            Update(issued => issued.Tokens[token] = service);
            return token;
        }

        /// <summary>Whether the sign-in stand-in issued this token for the service.</summary>
        public static bool IsValid(string service, string token) =>
            token != null && Update(issued => issued.Tokens.TryGetValue(token, out var s) && s == service);
    }
}
