/*
 * Runs a browser sign-in and hands the redirect URI back to an awaiting caller through a static
 * TaskCompletionSource. AuthenticateAsync cancels any pending attempt, stores the URL and starts
 * this activity. On its first resume the activity opens the URL in a Custom Tab, or sends a plain
 * view intent if the Custom Tabs service can't be bound. When the redirect arrives, the receiving
 * activity calls OnCallback. That brings this activity back and completes the task with the
 * intent's data URI. Any later resume that finds the task still pending counts as the user
 * cancelling.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using AndroidX.Browser.CustomTabs;
using Java.Lang;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using static AndroidX.Browser.CustomTabs.CustomTabsActivityManager;
using Exception = System.Exception;
using Toast = Android.Widget.Toast;
using Uri = Android.Net.Uri;

namespace MeltaRo
{
    /// <summary>
    /// SingleTask keeps one instance, so the restart from OnCallback returns to the existing
    /// instance, whose authStarted is already true.
    /// </summary>
    [Activity(LaunchMode = LaunchMode.SingleTask, Exported = false)]
    public class AuthorizationManagementActivity : Activity
    {
        /// <summary>
        /// Shared by the static entry points and the activity instance, so only one sign-in can be
        /// awaited at a time.
        /// </summary>
        private static TaskCompletionSource<System.Uri> tcsResponse;
        /// <summary>
        /// Kept static because the activity is started with a bare intent that carries no extras.
        /// </summary>
        private static Uri uri;
        private static CustomTabsActivityManager CustomTabsActivityManager { get; set; }
        private const string KEY_AUTHORIZATION_STARTED = "authStarted";
        /// <summary>
        /// False on the first resume, which launches the browser; true on later resumes, which end
        /// the flow.
        /// </summary>
        private bool authStarted;

        /// <summary>
        /// Order matters: the task is completed before this activity resumes again, so that
        /// resume's OnResume(null) finds it done and just finishes.
        /// </summary>
        internal static void OnCallback(Activity activity, Intent intent)
        {
            activity.StartActivity(new Intent(activity, typeof(AuthorizationManagementActivity)).AddFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop));
            activity.Finish();
            OnResume(intent);
        }

        internal static bool OnResume(Intent intent)
        {
            // Both a null and a completed task fail the != false test, so late or duplicate
            // callbacks are ignored.
            if (tcsResponse?.Task?.IsCompleted != false)
            {
                return false;
            }
            // Null means the activity came back without a redirect, which the awaiting caller sees
            // as a cancel.
            if (intent == null)
            {
                tcsResponse.SetException(new SyncUserCancelException());
                return false;
            }
            // A missing intent.Data or an unparsable URI throws here, and the exception goes to
            // the awaiting caller instead.
            try
            {
                tcsResponse?.TrySetResult(new System.Uri(intent.Data.ToString()));
                return true;
            }
            catch (Exception ex)
            {
                tcsResponse.TrySetException(ex);
            }

            return false;
        }

        public static Task<System.Uri> AuthenticateAsync(System.Uri url)
        {
            // Cancels the earlier attempt so its awaiter doesn't hang forever.
            if (tcsResponse?.Task?.IsCompleted == false)
            {
                tcsResponse.TrySetCanceled();
            }
            tcsResponse = new TaskCompletionSource<System.Uri>();
            uri = Uri.Parse(url.OriginalString);
            Platform.CurrentActivity.StartActivity(new Intent(Platform.CurrentActivity, typeof(AuthorizationManagementActivity)));
            return tcsResponse?.Task;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState != null)
            {
                authStarted = savedInstanceState.GetBoolean(KEY_AUTHORIZATION_STARTED, false);
            }
        }
        protected override void OnResume()
        {
            base.OnResume();

            if (!authStarted)
            {
                CustomTabsActivityManager = new CustomTabsActivityManager(this);
                CustomTabsActivityManager.CustomTabsServiceConnected += CustomTabsActivityManager_CustomTabsServiceConnected;
                // False when no Custom Tabs service could be bound, so the URL goes to any app
                // that handles a view intent.
                if (!CustomTabsActivityManager.BindService())
                {
                    Intent browserIntent = new Intent(Intent.ActionView, uri);

                    try
                    {
                        Platform.CurrentActivity.StartActivity(browserIntent);
                    }
                    catch (ActivityNotFoundException)
                    {
                        OnNoBrowserFoundError();
                    }
                    catch (System.Exception ex)
                    {
                        Tools.LogException(ex);
                        OnNoBrowserFoundError();
                    }
                }
                // Set on the fallback path too, so the next resume ends the flow.
                authStarted = true;
            }
            else
            {
                // A second resume means the browser was left, whether or not a redirect arrived
                // first.
                OnResume(null);
                Finish();
            }
        }

        /// <summary>
        /// Runs once per bind: it launches the URL, then unsubscribes, unbinds and drops the client
        /// and the manager.
        /// </summary>
        private void CustomTabsActivityManager_CustomTabsServiceConnected(ComponentName name, AndroidX.Browser.CustomTabs.CustomTabsClient client)
        {
            try
            {
                CustomTabsActivityManager.LaunchUrl(uri);
            }
            catch (ActivityNotFoundException)
            {
                OnNoBrowserFoundError();
            }
            CustomTabsActivityManager.CustomTabsServiceConnected -= CustomTabsActivityManager_CustomTabsServiceConnected;
            CustomTabsActivityManager.UnBindService();
            CustomTabsActivityManager.Client?.Dispose();
            CustomTabsActivityManager.Client = null;
            CustomTabsActivityManager = null;
        }

        /// <summary>
        /// Cancels the pending task so the caller doesn't wait for a browser that never opened.
        /// </summary>
        private void OnNoBrowserFoundError()
        {
            Tools.ShowToast("Cannot find browser app needed for authentication", Android.Widget.ToastLength.Long);
            OnResume(null);
            Finish();
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            // Keeps a recreated activity from launching the browser a second time.
            outState.PutBoolean(KEY_AUTHORIZATION_STARTED, authStarted);
        }
    }
}
