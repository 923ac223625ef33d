using Android.App;
using Android.Content;
using Android.OS;
using MeltaRo;

namespace Diarium
{
    /// <summary>
    /// Receives the browser sign-in redirects of the cloud and feed services (their callback schemes)
    /// and hands them to AuthorizationManagementActivity, which completes the pending sign-in.
    /// </summary>
    [Activity(Exported = true, NoHistory = true)]
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable },
        DataSchemes = new[] { "db-" + DropboxHelper.AppKey, "fbyourfacebookappid", "fitbit-your-client-id", "githubyourclientid", "com.googleusercontent.apps.yourclientid",
            "igyourfacebookappid", "stravayourclientid", "todoyourclientid", "twitteryourclientid", "untappdyourclientid" })]
    public class AuthCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            AuthorizationManagementActivity.OnCallback(this, Intent);
        }
    }
}
