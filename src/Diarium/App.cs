/*
 * Holds app-wide static state, storage paths and the rules for paid features: a recorded purchase
 * or a seven-day trial counted from the installation date unlocks them. TryResetProFeatures
 * returns sync, font, weather and two feed connections to free defaults once neither condition
 * holds. Initialize loads the settings that these properties read.
 */
using MeltaRo;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

namespace Diarium
{
	public class App
	{
		public const int StatusBarElevation = 12;
		public static DateTime LastPickerTime { get; set; }
		public static bool IsAppOpen { get; set; }
		public static bool PendingRestart { get; set; }

		public static string ExportPath { get; set; }

		private static Android.Graphics.Color accentColor;
		public static Android.Graphics.Color AccentColor
		{
			get { return accentColor; }
			set { accentColor = value; }
		}

		public static string DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "diary.db");
		public static string DatabaseBackupPath = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "backup.db");
		public static string SyncPath = Path.Combine(Android.App.Application.Context.CacheDir.AbsolutePath, "sync.db");

		public static void Initialize()
		{
			ServicePointManager.DefaultConnectionLimit = 20;
			Settings.Init();
		}

		/// <summary>
		/// A purchase or an unexpired trial counts as pro, so pro features stay on during the trial
		/// without buying.
		/// </summary>
		public static bool IsProVersion => Settings.IsAppBought || InTrialPhase;

		/// <summary>
		/// The trial ends exactly seven days after installation, at the same time of day.
		/// </summary>
		private static DateTimeOffset TrialEndDate => Settings.InstallationDate.AddDays(7);

		public static bool InTrialPhase => TrialEndDate > DateTimeOffset.Now;

		public static string GetTrialDaysRemainingText()
		{
			// Remaining days are floored, so 2.9 days left shows 2; after expiry the number turns
			// negative.
			return string.Format(Tools.GetString("TrialVersion"), (int)Math.Floor((TrialEndDate - DateTime.Now).TotalDays));
		}

		public static void ShowProFeaturePrompt()
		{
			IapHelper.ShowFeatureLockedPrompt();
		}

		public static void TryResetProFeatures()
		{
			if (!IsProVersion)
			{
				// The reset only runs while some pro setting still differs from its free default,
				// so the expiry prompt appears once rather than on every call.
				if (Settings.SyncMode != SyncMode.Disabled || StravaClient.Current.IsLoggedIn || Settings.FontFamily != null || Settings.FontSize != 15 || Settings.IntegrateWeather)
				{
					StravaClient.Current.Disconnect();
					TodoClient.Current.Disconnect();
					Settings.SyncMode = SyncMode.Disabled;
					Settings.FontFamily = null;
					Settings.FontSize = 15;
					Settings.CloudUser = null;
					Settings.IntegrateWeather = false;
					IapHelper.ShowTrialExpiredPrompt();
					FontDownloadHelper.OverrideFont(false, false);
				}
			}
		}

		public static List<FeedClient> FeedClients = new List<FeedClient>()
		{
			TwitterClient.Current,
			FacebookClient.Current,
			UntappdClient.Current,
			InstagramClient.Current,
			GoogleFitClient.Current,
			StravaClient.Current,
			TodoClient.Current,
			FitbitClient.Current,
			GitHubClient.Current
		};

		/// <summary>
		/// These bounds are computed once, relative to the day the type is first used.
		/// </summary>
		public static DateTime MinDate = DateTime.Today.AddYears(-150);
		public static DateTime MaxDate = DateTime.Today.AddYears(150);
	}
}
