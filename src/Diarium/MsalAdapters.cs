/*
 * Connects MSAL's extension points to the app: its HTTP traffic goes through the app's shared
 * HttpClient, and the interactive sign-in step runs through the app's own authentication flow on
 * the main thread.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Preference;
using MeltaRo;
using Java.IO;
using Match = System.Text.RegularExpressions.Match;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Diarium
{
    public class MsalHttpClientFactory : IMsalHttpClientFactory
    {
        public HttpClient GetHttpClient() => MeltaRo.Tools.HttpClient;
    }

    public class MsalWebUI : ICustomWebUi
    {
        public Task<Uri> AcquireAuthorizationCodeAsync(Uri authUri,
                                                       Uri redirectUri,
                                                       CancellationToken cancellationToken)
        {
            // The redirect URI is passed in its string form, and the task completes with the URI
            // that the shared flow returns.
            return MainThread.InvokeOnMainThreadAsync(() =>
                UnifiedAuth.AuthenticateAsync(authUri, $@"{redirectUri}"));
        }
    }
}
