using System;

namespace Diarium
{
    /// <summary>
    /// The Dropbox sign-in kept as JSON in SecureStorage ("Dropbox2"). ExpiresAt is local time, as
    /// DropboxHelper compares it with DateTime.Now.
    /// </summary>
    [SQLite.Preserve(AllMembers = true)]
    public class DropboxOAuthReponse
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public DateTime ExpiresAt { get; set; }

        /// <summary>A token that comes without an expiry never needs a refresh.</summary>
        public static DropboxOAuthReponse FromSdkResponse(Dropbox.Api.OAuth2Response response)
        {
            return new DropboxOAuthReponse
            {
                AccessToken = response.AccessToken,
                RefreshToken = response.RefreshToken,
                ExpiresAt = response.ExpiresAt?.ToLocalTime() ?? DateTime.MaxValue,
            };
        }
    }

    /// <summary>
    /// The answer of Dropbox's token endpoint to a refresh; member names match its JSON keys.
    /// </summary>
    [SQLite.Preserve(AllMembers = true)]
    public class DropboxRefreshTokenReponse
    {
        public string access_token { get; set; }
        public long expires_in { get; set; }
    }
}
