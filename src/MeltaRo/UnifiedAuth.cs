using System;
using System.Threading.Tasks;

// The app's redirect activity hands the sign-in redirects to AuthorizationManagementActivity.OnCallback.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Diarium")]

namespace MeltaRo
{
    /// <summary>
    /// Browser sign-in shared by all cloud and feed services. The page opens in a Custom Tab (or the
    /// browser); the task completes with the redirect URI, or fails with SyncUserCancelException
    /// when the user returns without one.
    /// </summary>
    public static class UnifiedAuth
    {
        public static Task<Uri> AuthenticateAsync(string url, string callbackUrl)
        {
            return AuthenticateAsync(new Uri(url), callbackUrl);
        }

        /// <summary>
        /// callbackUrl is not needed here: the redirect is caught by the activity registered for the
        /// callback scheme, which hands it to AuthorizationManagementActivity.OnCallback.
        /// </summary>
        public static Task<Uri> AuthenticateAsync(Uri url, string callbackUrl)
        {
            return AuthorizationManagementActivity.AuthenticateAsync(url);
        }
    }
}
