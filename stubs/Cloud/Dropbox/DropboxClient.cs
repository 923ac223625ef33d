// Stand-in for the Dropbox .NET SDK (Dropbox.Api, not served here): the client, the PKCE sign-in and
// the SDK's exceptions. The account's files live in DataDirectory/cloud/dropbox; a code that the sign-in
// page (the device's sign-in stand-in) issued is exchanged for a plain token string.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Cloud;

namespace Dropbox.Api
{
    public class DropboxClientConfig
    {
        public HttpClient HttpClient { get; set; }
    }

    public class DropboxClient : IDisposable
    {
        /// <summary>
        /// The config and its HttpClient are ignored here, whereas the SDK sends every request
        /// through that HttpClient.
        /// </summary>
        public DropboxClient(string accessToken, DropboxClientConfig config)
        {
            var account = new DropboxAccount(accessToken);
            Files = new global::Dropbox.Api.Files.Routes.FilesUserRoutes(account);
            Users = new global::Dropbox.Api.Users.Routes.UsersUserRoutes(account);
        }

        public global::Dropbox.Api.Files.Routes.FilesUserRoutes Files { get; }

        public global::Dropbox.Api.Users.Routes.UsersUserRoutes Users { get; }

        public void Dispose()
        {
        }
    }

    public enum OAuthResponseType
    {
        Token,
        Code,
    }

    public enum TokenAccessType
    {
        Legacy,
        Online,
        Offline,
    }

    public enum IncludeGrantedScopes
    {
        None,
        User,
        Team,
    }

    public class OAuth2Response
    {
        internal OAuth2Response(string accessToken, string refreshToken, DateTime? expiresAt)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
            ExpiresAt = expiresAt;
        }

        public string AccessToken { get; }

        public string RefreshToken { get; }

        /// <summary>Null for a token that does not expire.</summary>
        public DateTime? ExpiresAt { get; }
    }

    /// <summary>The code flow with a proof key: the authorize address for the browser, then the code exchange.</summary>
    public class PKCEOAuthFlow
    {
        private readonly string codeVerifier = CloudFolder.NewId(48);

        public Uri GetAuthorizeUri(OAuthResponseType oauthResponseType, string clientId, string redirectUri = null, string state = null,
            bool forceReapprove = false, bool disableSignup = false, string requireRole = null, bool forceReauthentication = false,
            TokenAccessType tokenAccessType = TokenAccessType.Legacy, string[] scopeList = null, IncludeGrantedScopes includeGrantedScopes = IncludeGrantedScopes.None)
        {
            var challenge = Convert.ToBase64String(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            var query = new List<string>
            {
                "response_type=" + (oauthResponseType == OAuthResponseType.Code ? "code" : "token"),
                "client_id=" + Uri.EscapeDataString(clientId),
                "code_challenge=" + challenge,
                "code_challenge_method=S256",
            };
            if (redirectUri != null) query.Add("redirect_uri=" + Uri.EscapeDataString(redirectUri));
            if (state != null) query.Add("state=" + Uri.EscapeDataString(state));
            if (forceReapprove) query.Add("force_reapprove=true");
            if (disableSignup) query.Add("disable_signup=true");
            if (requireRole != null) query.Add("require_role=" + Uri.EscapeDataString(requireRole));
            if (forceReauthentication) query.Add("force_reauthentication=true");
            if (tokenAccessType != TokenAccessType.Legacy) query.Add("token_access_type=" + tokenAccessType.ToString().ToLowerInvariant());
            if (scopeList != null) query.Add("scope=" + Uri.EscapeDataString(string.Join(" ", scopeList)));
            if (includeGrantedScopes != IncludeGrantedScopes.None) query.Add("include_granted_scopes=" + includeGrantedScopes.ToString().ToLowerInvariant());
            return new Uri("https://www.dropbox.com/oauth2/authorize?" + string.Join("&", query));
        }

        /// <summary>Redeems the code the browser sign-in handed back and issues a token for the account.</summary>
        public Task<OAuth2Response> ProcessCodeFlowAsync(string code, string appKey, string redirectUri = null, HttpClient client = null)
        {
            if (string.IsNullOrEmpty(code))
            {
                throw new ArgumentNullException(nameof(code));
            }
            if (!Xamarin.Android.Net.SignIn.Redeem("www.dropbox.com", code))
            {
                throw new DropboxException("invalid_grant: the code was not issued by the sign-in or was used already");
            }
            // The appKey, redirectUri and client arguments are ignored, and the response never
            // carries a refresh token or an expiry; the service does return a refresh token when
            // offline access was asked for.
            return Task.FromResult(new OAuth2Response(DropboxAccount.IssueToken(), null, null));
        }
    }

    public class DropboxException : Exception
    {
        internal DropboxException(string message) : base(message)
        {
        }
    }

    /// <summary>A route's own error, e.g. a path that was not found.</summary>
    public class ApiException<TError> : DropboxException
    {
        internal ApiException(TError errorResponse, string message) : base(message)
        {
            ErrorResponse = errorResponse;
        }

        public TError ErrorResponse { get; }
    }

    public class AuthException : DropboxException
    {
        internal AuthException(Auth.AuthError errorResponse) : base(errorResponse.Tag)
        {
            ErrorResponse = errorResponse;
        }

        public Auth.AuthError ErrorResponse { get; }
    }

    /// <summary>The stand-in sets no rate limit, so it never throws this.</summary>
    public class RateLimitException : DropboxException
    {
        internal RateLimitException(int retryAfter) : base("too_many_requests")
        {
            RetryAfter = retryAfter;
        }

        public int RetryAfter { get; }
    }
}

namespace Dropbox.Api.Auth
{
    public class AuthError
    {
        internal AuthError(string tag)
        {
            Tag = tag;
        }

        internal string Tag { get; }

        public bool IsInvalidAccessToken => Tag == "invalid_access_token";

        public bool IsExpiredAccessToken => Tag == "expired_access_token";
    }
}

namespace Dropbox.Api.Users
{
    public class FullAccount
    {
        internal FullAccount(string email)
        {
            Email = email;
        }

        public string Email { get; }
    }
}

namespace Dropbox.Api.Users.Routes
{
    public class UsersUserRoutes
    {
        private readonly DropboxAccount account;

        internal UsersUserRoutes(DropboxAccount account)
        {
            this.account = account;
        }

        public Task<FullAccount> GetCurrentAccountAsync()
        {
            account.Authorize();
            // The email is a fixed value here, whereas the service returns the details of the
            // account that owns the token.
            return Task.FromResult(new FullAccount(DropboxAccount.Email));
        }
    }
}

namespace Dropbox.Api.FileProperties
{
    public class TemplateFilterBase
    {
    }
}

namespace Cloud
{
    /// <summary>The stand-in Dropbox account: its files, and the tokens handed out for it.</summary>
    internal class DropboxAccount
    {
        public const string Email = "user@example.com";
        private const string Service = "dropbox";
        private readonly string accessToken;

        public DropboxAccount(string accessToken)
        {
            this.accessToken = accessToken;
        }

        public class Tokens
        {
            public List<string> Issued { get; set; } = new List<string>();
        }

        /// <summary>The folder the app's Dropbox paths start from.</summary>
        public string Root => CloudFolder.Root(Service);

        /// <summary>The folder that holds the data of upload sessions not yet finished.</summary>
        public string Sessions
        {
            get
            {
                var dir = System.IO.Path.Combine(CloudFolder.Records(Service), "sessions");
                System.IO.Directory.CreateDirectory(dir);
                return dir;
            }
        }

        public static string IssueToken()
        {
            var token = CloudFolder.NewId();
            CloudFolder.Update<Tokens, bool>(Service, "tokens", t =>
            {
                t.Issued.Add(token);
                return true;
            });
            return token;
        }

        /// <summary>Every call checks the bearer token first, as the API does.</summary>
        public void Authorize()
        {
            // Tokens issued here never expire and are never revoked, so the expired-token case of
            // AuthError never arises, unlike with the service's short-lived tokens.
            if (accessToken == null || !CloudFolder.Load<Tokens>(Service, "tokens").Issued.Contains(accessToken))
            {
                throw new Dropbox.Api.AuthException(new Dropbox.Api.Auth.AuthError("invalid_access_token"));
            }
        }
    }
}
