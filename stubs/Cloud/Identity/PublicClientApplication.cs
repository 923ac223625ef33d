// Stand-in for MSAL.NET's Android build (Microsoft.Identity.Client), whose sign-in service cannot be
// reached from here. Accounts and tokens are cached on the device (DataDirectory/msal). Interactive
// sign-in runs as on Android: the browser is started for a result from the parent activity, and the
// redirect comes back through AuthenticationContinuationHelper; the code in it is accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Cloud;

namespace Microsoft.Identity.Client
{
    /// <summary>
    /// Both ways of getting a token end in the same TokenCache. The silent builder reads the entry
    /// stored under the account's username and, when that entry is near expiry or a refresh is
    /// forced, trades its refresh token through MicrosoftAccount.Refresh. The interactive builder
    /// starts the browser from the parent activity with an authorize URL that carries a fresh
    /// state. It then waits on AuthenticationContinuationHelper for the redirect and redeems the
    /// redirect's code through MicrosoftAccount.Redeem. TokenCache keeps one entry per username,
    /// ignoring case, for each client id, and its lock is static, so every cache shares it.
    /// </summary>
    public interface IMsalHttpClientFactory
    {
        HttpClient GetHttpClient();
    }

    /// <summary>
    /// IAccount here has only Username, while MSAL's IAccount also has HomeAccountId and
    /// Environment.
    /// </summary>
    public interface IAccount
    {
        string Username { get; }
    }

    public interface IPublicClientApplication
    {
        Task<IEnumerable<IAccount>> GetAccountsAsync();

        AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account);

        AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes);

        Task RemoveAsync(IAccount account);
    }

    public sealed class PublicClientApplicationBuilder
    {
        private readonly string clientId;

        private PublicClientApplicationBuilder(string clientId)
        {
            this.clientId = clientId;
        }

        public static PublicClientApplicationBuilder Create(string clientId)
        {
            return new PublicClientApplicationBuilder(clientId);
        }

        /// <summary>Kept for the calls to the sign-in service, which the stand-in does not make over HTTP.</summary>
        public PublicClientApplicationBuilder WithHttpClientFactory(IMsalHttpClientFactory httpClientFactory)
        {
            return this;
        }

        public IPublicClientApplication Build()
        {
            return new PublicClientApplication(clientId);
        }
    }

    /// <summary>
    /// This result carries only the access token, the tenant id and the account, while MSAL's
    /// AuthenticationResult also gives ExpiresOn, Scopes, IdToken and more.
    /// </summary>
    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, string tenantId, IAccount account)
        {
            AccessToken = accessToken;
            TenantId = tenantId;
            Account = account;
        }

        public string AccessToken { get; }

        public string TenantId { get; }

        public IAccount Account { get; }
    }

    public sealed class AcquireTokenSilentParameterBuilder
    {
        private readonly PublicClientApplication application;
        private readonly string[] scopes;
        private readonly IAccount account;
        private bool forceRefresh;

        internal AcquireTokenSilentParameterBuilder(PublicClientApplication application, string[] scopes, IAccount account)
        {
            this.application = application;
            this.scopes = scopes;
            this.account = account;
        }

        public AcquireTokenSilentParameterBuilder WithForceRefresh(bool forceRefresh)
        {
            this.forceRefresh = forceRefresh;
            return this;
        }

        /// <summary>
        /// The cached token while it has more than 5 minutes left and no refresh is forced;
        /// otherwise a new one for the cached refresh token. No usable cache entry, or a refresh
        /// token the service no longer knows, means the user has to sign in again.
        /// </summary>
        public Task<AuthenticationResult> ExecuteAsync()
        {
            return Task.Run(() =>
            {
                // A null account looks up a null username, so unless some entry has no username it
                // ends as no_tokens_found; MSAL instead throws MsalUiRequiredException with the
                // code user_null for a null account.
                var cached = application.Cache.Find(account?.Username);
                if (cached == null)
                {
                    throw new MsalUiRequiredException("no_tokens_found", "No token was found in the cache for this account.");
                }
                // The requested scopes are never compared with the entry's Scopes, so the cached
                // token comes back for any scopes asked for. MSAL returns a cached token only when
                // it was issued for the requested scopes.
                if (!forceRefresh && cached.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5).UtcTicks)
                {
                    return application.ToResult(cached);
                }
                var issued = MicrosoftAccount.Refresh(cached.RefreshToken);
                if (issued == null)
                {
                    throw new MsalUiRequiredException("invalid_grant", "The refresh token is no longer valid; the user has to sign in again.");
                }
                return application.ToResult(application.Cache.Store(issued, scopes));
            });
        }
    }

    public sealed class AcquireTokenInteractiveParameterBuilder
    {
        /// <summary>The request code MSAL starts its browser sign-in with.</summary>
        private const int RequestCode = 1001;
        private readonly PublicClientApplication application;
        private readonly string[] scopes;
        private Activity parent;

        internal AcquireTokenInteractiveParameterBuilder(PublicClientApplication application, string[] scopes)
        {
            this.application = application;
            this.scopes = scopes;
        }

        public AcquireTokenInteractiveParameterBuilder WithParentActivityOrWindow(Activity parent)
        {
            this.parent = parent;
            return this;
        }

        public async Task<AuthenticationResult> ExecuteAsync()
        {
            if (parent == null)
            {
                throw new InvalidOperationException("On Xamarin.Android, you have to specify the current Activity from which the browser pop-up will be displayed using the WithParentActivityOrWindow method.");
            }
            var redirectUri = "msal" + application.ClientId + "://auth";
            var state = CloudFolder.NewId(16);
            var authorizeUri = "https://" + MicrosoftAccount.Host + "/common/oauth2/v2.0/authorize"
                + "?client_id=" + Uri.EscapeDataString(application.ClientId)
                + "&response_type=code"
                + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
                + "&scope=" + Uri.EscapeDataString(string.Join(" ", scopes.Concat(new[] { "openid", "offline_access", "profile" })))
                + "&state=" + state
                + "&prompt=select_account";

            var pending = AuthenticationContinuationHelper.Expect(RequestCode);
            try
            {
                parent.StartActivityForResult(new Intent(Intent.ActionView, Android.Net.Uri.Parse(authorizeUri)), RequestCode);
            }
            catch (ActivityNotFoundException e)
            {
                AuthenticationContinuationHelper.Forget(RequestCode);
                throw new MsalClientException("android_activity_not_found", "No browser was found to sign in with: " + e.Message);
            }

            var (resultCode, data) = await pending.ConfigureAwait(false);
            var redirect = data?.Data;
            if (resultCode != Result.Ok || redirect == null)
            {
                throw new MsalClientException(MsalError.AuthenticationCanceledError, "User canceled authentication.");
            }
            var returnedState = redirect.GetQueryParameter("state");
            if (returnedState != null && returnedState != state)
            {
                throw new MsalClientException("state_mismatch", "The state returned by the sign-in does not match the one sent.");
            }
            var error = redirect.GetQueryParameter("error");
            if (error != null)
            {
                throw new MsalServiceException(error, redirect.GetQueryParameter("error_description") ?? error);
            }
            var issued = MicrosoftAccount.Redeem(redirect.GetQueryParameter("code"));
            if (issued == null)
            {
                throw new MsalServiceException("invalid_grant", "The sign-in returned no authorization code.");
            }
            return application.ToResult(application.Cache.Store(issued, scopes));
        }
    }

    /// <summary>
    /// Carries the result of the browser sign-in back to MSAL. The app calls it from the parent
    /// activity's OnActivityResult; a request code MSAL did not start with is ignored.
    /// </summary>
    public static class AuthenticationContinuationHelper
    {
        private static readonly Dictionary<int, TaskCompletionSource<(Result, Intent)>> pending = new Dictionary<int, TaskCompletionSource<(Result, Intent)>>();

        public static void SetAuthenticationContinuationEventArgs(int requestCode, Result resultCode, Intent data)
        {
            TaskCompletionSource<(Result, Intent)> waiting;
            lock (pending)
            {
                if (!pending.Remove(requestCode, out waiting))
                {
                    return;
                }
            }
            waiting.TrySetResult((resultCode, data));
        }

        /// <summary>A new sign-in replaces one still waiting under the same request code, which ends as cancelled.</summary>
        internal static Task<(Result, Intent)> Expect(int requestCode)
        {
            var waiting = new TaskCompletionSource<(Result, Intent)>(TaskCreationOptions.RunContinuationsAsynchronously);
            TaskCompletionSource<(Result, Intent)> replaced;
            lock (pending)
            {
                pending.Remove(requestCode, out replaced);
                pending[requestCode] = waiting;
            }
            replaced?.TrySetResult((Result.Canceled, null));
            return waiting.Task;
        }

        internal static void Forget(int requestCode)
        {
            lock (pending)
            {
                pending.Remove(requestCode);
            }
        }
    }

    public class MsalException : Exception
    {
        public MsalException(string errorCode, string errorMessage) : base(errorMessage)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; }
    }

    public class MsalClientException : MsalException
    {
        public MsalClientException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public class MsalServiceException : MsalException
    {
        public MsalServiceException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public class MsalUiRequiredException : MsalServiceException
    {
        public MsalUiRequiredException(string errorCode, string errorMessage) : base(errorCode, errorMessage)
        {
        }
    }

    public static class MsalError
    {
        public const string AuthenticationCanceledError = "authentication_canceled";
        public const string AccessDenied = "access_denied";
    }

    internal sealed class PublicClientApplication : IPublicClientApplication
    {
        public PublicClientApplication(string clientId)
        {
            ClientId = clientId;
            Cache = new TokenCache(clientId);
        }

        public string ClientId { get; }

        public TokenCache Cache { get; }

        public Task<IEnumerable<IAccount>> GetAccountsAsync()
        {
            return Task.FromResult<IEnumerable<IAccount>>(Cache.Accounts().Select(a => new Account(a.Username)).ToList());
        }

        public AcquireTokenSilentParameterBuilder AcquireTokenSilent(IEnumerable<string> scopes, IAccount account)
        {
            return new AcquireTokenSilentParameterBuilder(this, scopes.ToArray(), account);
        }

        public AcquireTokenInteractiveParameterBuilder AcquireTokenInteractive(IEnumerable<string> scopes)
        {
            return new AcquireTokenInteractiveParameterBuilder(this, scopes.ToArray());
        }

        public Task RemoveAsync(IAccount account)
        {
            Cache.Remove(account?.Username);
            return Task.CompletedTask;
        }

        public AuthenticationResult ToResult(TokenCache.Entry entry)
        {
            return new AuthenticationResult(entry.AccessToken, entry.TenantId, new Account(entry.Username));
        }
    }

    internal sealed class Account : IAccount
    {
        public Account(string username)
        {
            Username = username;
        }

        public string Username { get; }
    }

    /// <summary>The device's token cache of one client id: DataDirectory/msal/CLIENTID.json.</summary>
    internal sealed class TokenCache
    {
        private static readonly object fileLock = new object();
        private readonly string clientId;

        public TokenCache(string clientId)
        {
            this.clientId = clientId;
        }

        public class Entry
        {
            public string Username { get; set; }
            public string TenantId { get; set; }
            public string AccessToken { get; set; }
            public long ExpiresOn { get; set; }
            public string RefreshToken { get; set; }
            public string[] Scopes { get; set; }
        }

        private string File
        {
            get
            {
                var dir = Path.Combine(Android.Host.DataDirectory, "msal");
                Directory.CreateDirectory(dir);
                return Path.Combine(dir, clientId + ".json");
            }
        }

        public List<Entry> Accounts()
        {
            lock (fileLock)
            {
                return System.IO.File.Exists(File) ? JsonSerializer.Deserialize<List<Entry>>(System.IO.File.ReadAllText(File)) : new List<Entry>();
            }
        }

        public Entry Find(string username)
        {
            return Accounts().FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));
        }

        public Entry Store(MicrosoftAccount.Issued issued, string[] scopes)
        {
            var entry = new Entry
            {
                Username = issued.Username,
                TenantId = MicrosoftAccount.TenantId,
                AccessToken = issued.AccessToken,
                ExpiresOn = issued.ExpiresOn.UtcTicks,
                RefreshToken = issued.RefreshToken,
                Scopes = scopes,
            };
            lock (fileLock)
            {
                var accounts = Accounts().Where(a => !string.Equals(a.Username, entry.Username, StringComparison.OrdinalIgnoreCase)).ToList();
                accounts.Add(entry);
                System.IO.File.WriteAllText(File, JsonSerializer.Serialize(accounts));
            }
            return entry;
        }

        public void Remove(string username)
        {
            lock (fileLock)
            {
                var accounts = Accounts().Where(a => !string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase)).ToList();
                System.IO.File.WriteAllText(File, JsonSerializer.Serialize(accounts));
            }
        }
    }
}

namespace Microsoft.Identity.Client.Extensibility
{
    /// <summary>A web UI the app supplies to run the browser part of an interactive sign-in itself.</summary>
    public interface ICustomWebUi
    {
        Task<Uri> AcquireAuthorizationCodeAsync(Uri authorizationUri, Uri redirectUri, CancellationToken cancellationToken);
    }
}
