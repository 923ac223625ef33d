/*
 * Sets up billing, analytics, theme and fonts when the process starts, and watches every
 * activity's lifecycle. Each new activity gets its accent theme, dark-mode flag and screen-capture
 * protection. A shared started-activity counter marks when the app enters or leaves the
 * foreground, which drives the login screen, sync checks and reminders. Recent use of a picker
 * (LastPickerTime) suppresses login and sync for three minutes, so returning from a picker does
 * not trigger them.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Runtime;
using Android.Content;
using Android.Views;
using Android.Widget;
using MeltaRo;
using Google.Android.Material.Color;
using Android.Graphics;
using Xamarin.Essentials;

namespace Diarium
{
	[Application(Theme = "@style/MyTheme.Splash", AllowBackup = false)]
	public class MainApplication : Application, Application.IActivityLifecycleCallbacks
	{
		/// <summary>
		/// Number of started but not yet stopped activities; it returns to 0 once the app is fully
		/// in the background.
		/// </summary>
		private static int numStarted;
		private static DateTime appStopped;

		private const string key1 = "LHHCHk@OCfjpijhF8v1C@PDG@@NB@P9@LHHCBfJB@PD@sdKUtYI3H67T4OlSTbL3XHC1d3P2CFMRyJ5k**B@DYcIWxRf34*g`nT[ISqOx9ujse@GUTHVjnoN@.*pG";
		private const string key2 = "-Cag43t3jVm;rDDX{2Wart{tJEgMephcWHI7WSjft)`2olu2@`Z2a-XM1dI6TajfLiS0{r7NlxltWrJ4;QXciQn{JVDl2)FN5fg@cFhNhcPDp2E7NStGNxK:Rh;r4";
		private const string key3 = "zN,E:fK7o5GBwh4g[@A`JG4zFa2yavljNLFAWiAl1mL(W2s`@rksJL;05gwT1v{zBwVLD0B;,ai:r[36Z{Uheuo{rF`@TloRWsH@GIEVp({1tUjSJSEY@LmzH(WeN:dj2gBPHA[tJGBRBA";

		public MainApplication (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		public override void OnCreate ()
		{
			base.OnCreate ();

			// The purchase callback persists the bought flag that IsProVersion reads.
			GoogleBillingHelper.Init(key1, key2, key3, (s, e) =>
			{
				Settings.IsAppBought = true;
			});

			Xamarin.Essentials.Platform.Init(this);
			// Registering here makes the OnActivity methods below run for every activity in the
			// process.
			RegisterActivityLifecycleCallbacks(this);

			GumroadHelper.GumroadId = "diarium_android";
			GumroadHelper.ProVersionKey = "isAppBought";

			Microsoft.AppCenter.AppCenter.Start("YOUR_APPCENTER_APP_SECRET",
				typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));
			App.Initialize();
			Helper.UpdateTheme();

			FontDownloadHelper.OverrideFont(true, false);

			AndroidEnvironment.UnhandledExceptionRaiser += (s, e) =>
			{
				// Only this sign-in error is handled: with no browser, cloud sign-in cannot
				// finish, so sync is switched off.
				if (e.Exception is Microsoft.Identity.Client.MsalClientException msal && msal.ErrorCode == "android_activity_not_found")
				{
					Tools.ShowToast("No web browser found. Plese install or enable a web browser.", ToastLength.Long);
					Settings.SyncMode = SyncMode.Disabled;
				}
			};
		}

		public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
		{
			bool fromNotification = activity.Intent?.GetBooleanExtra("fromNotification", false) == true;
			// An upper-cased stored key that matches a palette entry picks that theme. An unknown
			// key is cleared when dynamic colors exist, or replaced by the first palette entry
			// otherwise.
			string accentColor = Settings.AccentColor?.ToUpper();
			if (accentColor != null)
			{
				if (ColorPreference.Colors.TryGetValue(accentColor, out int accent))
				{
					activity.SetTheme(accent);
				}
				else if (DynamicColors.IsDynamicColorAvailable)
				{
					accentColor = null;
					Settings.AccentColor = null;
				}
				else
				{
					var first = ColorPreference.Colors.First();
					Settings.AccentColor = first.Key;
					activity.SetTheme(first.Value);
				}
			}

			// A secure window keeps screen content out of screenshots and recent-app previews when
			// an app lock is set or the activity came from a notification.
			if (Settings.LoginMethod != LoginMethod.None || fromNotification)
			{
				activity.Window.SetFlags(WindowManagerFlags.Secure, WindowManagerFlags.Secure);
			}

			// A null key also covers a cleared one, so a base theme is set and dynamic colors are
			// layered over it.
			if (accentColor == null)
			{
				activity.SetTheme(Resource.Style.MyTheme_Green);
				DynamicColors.ApplyToActivityIfAvailable(activity);
			}

			if (Settings.PitchBlackBackground)
			{
				activity.Theme.ApplyStyle(Resource.Style.BlackBackgroundOverlay, true);
			}

			// The colors are read after all theme changes, so they reflect the final theme.
			App.AccentColor = new Color(MaterialColors.GetColor(activity, Google.Android.Material.Resource.Attribute.ColorPrimary, 0));
			Helper.ColorOnPrimary = new Color(MaterialColors.GetColor(activity, Google.Android.Material.Resource.Attribute.ColorOnPrimary, 0));
			// Theme 2 follows the system night mode, 1 forces dark, and any other value means
			// light.
			Helper.IsDarkTheme = Settings.Theme == 2 ? Context.Resources.Configuration.UiMode.HasFlag(Android.Content.Res.UiMode.NightYes) : Settings.Theme == 1;
		}

		public void OnActivityDestroyed(Activity activity)
		{
		}

		public void OnActivityPaused(Activity activity)
		{
		}

		public void OnActivityResumed(Activity activity)
		{
		}

		public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
		{
		}

		public void OnActivityStarted(Activity activity)
		{
			Settings.SyncNotificationShown = false;

			var isEntryActivity = activity is LoginActivity || activity is ShareTargetActivity || activity is ShortcutActivity;
			if (App.PendingRestart && !isEntryActivity)
			{
				App.PendingRestart = false;
				Restart(activity);
			}

			if (!isEntryActivity && !App.IsAppOpen && ShowLogin(activity))
			{
				var intent = new Intent(activity, typeof(LoginActivity)).SetFlags(ActivityFlags.NoAnimation);
				activity.StartActivity(intent);
				activity.OverridePendingTransition(0, 0);
			}

			// The first started activity brings the app to the foreground. A sync check is skipped
			// if a picker was used in the last three minutes.
			if (++numStarted == 1)
			{
				App.IsAppOpen = true;
				if (DateTime.Now - App.LastPickerTime > TimeSpan.FromMinutes(3))
				{
					SyncManager.IsSynced(Helper.CanAutoSync).ConfigureAwait(false);
				}
			}
			// The reset makes the picker grace period apply only to the next foreground change.
			App.LastPickerTime = DateTime.MinValue;
		}

		public static bool ShowLogin(Activity newActivity)
		{
			// Login is required only when a method is set and the activity belongs to this
			// namespace. No picker may have been used within three minutes, and the app must have
			// been stopped more than five seconds earlier: a stop 3 seconds ago shows no login.
			return Settings.LoginMethod != LoginMethod.None && newActivity.GetType().Namespace == typeof(MainApplication).Namespace && DateTime.Now - App.LastPickerTime > TimeSpan.FromMinutes(3) && DateTime.Now - appStopped > TimeSpan.FromSeconds(5);
		}

		public void OnActivityStopped(Activity activity)
		{
			if (--numStarted == 0)
			{
				App.IsAppOpen = false;
				// Entry activities do not update the stop time, so leaving them does not restart
				// the five-second window.
				if (!(activity is LoginActivity) && !(activity is ShareTargetActivity) && !(activity is ShortcutActivity))
					appStopped = DateTime.Now;

				if (DateTime.Now - App.LastPickerTime > TimeSpan.FromMinutes(3))
				{
					PeriodicTask.CheckReminderNotifications(false);
					Tools.Forget(SyncManager.CheckSync());
				}
			}
		}

		public static void Restart(Activity activity)
		{
			// A null argument falls back to the running activity, and nothing happens if there is
			// none.
			if (activity == null)
				activity = Tools.RunningActivity;

			if (activity != null)
			{
				activity.StartActivity(MainActivity.GetIntent(activity).SetAction("forceReload"));
			}
		}

		public override void OnTrimMemory(TrimMemory level)
		{
			base.OnTrimMemory(level);
			// Image caches are trimmed at the same level before a full garbage collection.
			Bumptech.Glide.Glide.Get(this).OnTrimMemory(level);
			System.GC.Collect();
		}
	}
}
