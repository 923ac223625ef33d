// Stand-in for the Microsoft sign-in service (Microsoft identity platform) behind MSAL and the To Do
// sign-in, which cannot be reached from here: it redeems the authorization codes that its sign-in page (the
// device's sign-in stand-in) issued and issues plain token strings for its one personal account, which
// Microsoft Graph then checks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Cloud
{
    internal static class MicrosoftAccount
    {
        public const string Host = "login.microsoftonline.com";
        public const string Username = "user@example.com";
        /// <summary>The tenant that personal Microsoft accounts sign in with.</summary>
        public const string TenantId = "9188040d-6c67-4c5b-b112-36a304b66dad";
        private const string Service = "microsoft";
        private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);

        public class Issued
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public DateTimeOffset ExpiresOn { get; set; }
            public string Username { get; set; }
        }

        /// <summary>Access tokens with their expiry (UTC ticks), and the refresh tokens handed out.</summary>
        public class Tokens
        {
            public Dictionary<string, long> Access { get; set; } = new Dictionary<string, long>();
            public List<string> Refresh { get; set; } = new List<string>();
        }

        /// <summary>Exchanges an authorization code; null when there is none.</summary>
        public static Issued Redeem(string code)
        {
            return Xamarin.Android.Net.SignIn.Redeem(Host, code) ? Issue(CloudFolder.NewId()) : null;
        }

        /// <summary>A new access token for a refresh token this service handed out; null otherwise.</summary>
        public static Issued Refresh(string refreshToken)
        {
            var known = refreshToken != null && CloudFolder.Load<Tokens>(Service, "tokens").Refresh.Contains(refreshToken);
            return known ? Issue(refreshToken) : null;
        }

        public static bool IsValid(string accessToken)
        {
            return accessToken != null
                && CloudFolder.Load<Tokens>(Service, "tokens").Access.TryGetValue(accessToken, out var expires)
                && expires > DateTime.UtcNow.Ticks;
        }

        private static Issued Issue(string refreshToken)
        {
            var issued = new Issued
            {
                AccessToken = CloudFolder.NewId(),
                RefreshToken = refreshToken,
                ExpiresOn = DateTimeOffset.UtcNow + Lifetime,
                Username = Username,
            };
            CloudFolder.Update<Tokens, bool>(Service, "tokens", tokens =>
            {
                foreach (var expired in tokens.Access.Where(t => t.Value <= DateTime.UtcNow.Ticks).Select(t => t.Key).ToList())
                {
                    tokens.Access.Remove(expired);
                }
                tokens.Access[issued.AccessToken] = issued.ExpiresOn.UtcTicks;
                if (!tokens.Refresh.Contains(refreshToken))
                {
                    tokens.Refresh.Add(refreshToken);
                }
                return true;
            });
            return issued;
        }

        /// <summary>
        /// The OAuth 2 token endpoint (/{tenant}/oauth2/v2.0/token): grant_type authorization_code
        /// or refresh_token, answered with the token JSON or an invalid_grant error.
        /// </summary>
        internal static async Task<HttpResponseMessage> HandleTokenRequestAsync(HttpRequestMessage request)
        {
            if (request.Method != HttpMethod.Post || !request.RequestUri.AbsolutePath.EndsWith("/oauth2/v2.0/token"))
            {
                return Servers.Answer(request, HttpStatusCode.NotFound, null);
            }
            var body = request.Content == null ? string.Empty : await request.Content.ReadAsStringAsync().ConfigureAwait(false);
            var form = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : string.Empty);
            form.TryGetValue("grant_type", out var grant);
            form.TryGetValue("scope", out var scope);

            Issued issued = null;
            if (grant == "authorization_code")
            {
                issued = Redeem(form.GetValueOrDefault("code"));
            }
            else if (grant == "refresh_token")
            {
                issued = Refresh(form.GetValueOrDefault("refresh_token"));
            }

            string json;
            HttpStatusCode status;
            if (issued == null)
            {
                status = HttpStatusCode.BadRequest;
                json = JsonSerializer.Serialize(new Dictionary<string, object>
                {
                    ["error"] = grant == "authorization_code" || grant == "refresh_token" ? "invalid_grant" : "unsupported_grant_type",
                    ["error_description"] = "The provided grant is not valid.",
                });
            }
            else
            {
                status = HttpStatusCode.OK;
                var seconds = (long)(issued.ExpiresOn - DateTimeOffset.UtcNow).TotalSeconds;
                json = JsonSerializer.Serialize(new Dictionary<string, object>
                {
                    ["token_type"] = "Bearer",
                    ["scope"] = scope ?? string.Empty,
                    ["expires_in"] = seconds,
                    ["ext_expires_in"] = seconds,
                    ["access_token"] = issued.AccessToken,
                    ["refresh_token"] = issued.RefreshToken,
                });
            }
            return Servers.Answer(request, status, new StringContent(json, Encoding.UTF8, "application/json"));
        }
    }
}
