using System;
using System.Collections.Generic;
using System.Globalization;
using MeltaRo;

namespace Diarium
{
	/// <summary>
	/// The app's settings, kept in the default shared preferences. A setting that a preference
	/// screen shows is stored under that preference's key and in the type the preference writes
	/// (switches as bool, lists as string), so both sides read the same value. Values are cached;
	/// SettingsActivity evicts a key when a preference screen changes it.
	/// </summary>
	public static class Settings
	{
		static Dictionary<string, object> cache = new Dictionary<string, object>();

		const int DefaultFontSize = 15;
		const int DefaultTheme = 2; //follow the system
		static readonly TimeSpan DefaultRemindingTime = new TimeSpan(20, 0, 0);

		/// <summary>
		/// Starts with an empty cache and stores the defaults of the settings that are not stored
		/// yet; the first start also records the installation date, which the trial counts from.
		/// </summary>
		public static void Init()
		{
			cache = new Dictionary<string, object>();

			if (!Tools.Prefs.Contains("installationDate"))
			{
				InstallationDate = DateTimeOffset.Now;
				// The background task has not been able to run yet, so the blocked-task warning
				// waits from the first start on.
				LastBackgroundTaskExecution = DateTimeOffset.Now;
			}

			SettingsHelper.CheckSetting("pref_sync_mode", ((int)SyncMode.Disabled).ToString(CultureInfo.InvariantCulture), cache);
			SettingsHelper.CheckSetting("pref_autoSync", ((int)AutoSync.Enabled).ToString(CultureInfo.InvariantCulture), cache);
			SettingsHelper.CheckSetting("pref_fontSize", DefaultFontSize.ToString(CultureInfo.InvariantCulture), cache);
			SettingsHelper.CheckSetting("pref_theme", DefaultTheme.ToString(CultureInfo.InvariantCulture), cache);
			SettingsHelper.CheckSetting("pref_login_method", ((int)LoginMethod.None).ToString(CultureInfo.InvariantCulture), cache);
			SettingsHelper.CheckSetting("pref_toastFrequency", ((int)ToastFrequency.Never).ToString(CultureInfo.InvariantCulture), cache);
			SettingsHelper.CheckSetting("pref_attachmentCompression", ((int)AttachmentCompression.Standard).ToString(CultureInfo.InvariantCulture), cache);
			SettingsHelper.CheckSetting("pref_defaultTemplate", "0", cache);
			SettingsHelper.CheckSetting("dailyRemindingTime", DefaultRemindingTime, cache);
			SettingsHelper.CheckSetting("entryPreviewMode", 1, cache);
			SettingsHelper.CheckSetting("showEntryHeading", true, cache);
			SettingsHelper.CheckSetting("tagsInTimeline", true, cache);
			SettingsHelper.CheckSetting("showCalendar", true, cache);
			SettingsHelper.CheckSetting("showBlockedBackgroundTaskWarning", true, cache);
			SettingsHelper.CheckSetting("pref_showSyncNotification", true, cache);
		}

		/// <summary>
		/// Drops a cached value, so the next read takes it from the preferences again.
		/// </summary>
		public static void RemoveFromCache(string key)
		{
			lock (Tools.Prefs)
			{
				cache.Remove(key);
			}
		}

		public static void SetSetting<T>(string key, T value) => SettingsHelper.SetSetting(key, value, cache);

		/// <summary>
		/// A stored value, or defaultValue while the key has never been stored.
		/// </summary>
		static T Get<T>(string key, T defaultValue = default)
		{
			if (!cache.ContainsKey(key) && !Tools.Prefs.Contains(key))
			{
				return defaultValue;
			}
			return SettingsHelper.GetSetting<T>(key, cache);
		}

		static void Set<T>(string key, T value) => SettingsHelper.SetSetting(key, value, cache);

		/// <summary>
		/// List preferences store their values as strings.
		/// </summary>
		static int GetListValue(string key, int defaultValue)
		{
			return int.TryParse(Get<string>(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;
		}

		static void SetListValue(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

		#region Preference screens

		public static bool ShowEntryTime
		{
			get => Get<bool>("showEntryTime");
			set => Set("showEntryTime", value);
		}

		public static bool ShowEntryHeading
		{
			get => Get("showEntryHeading", true);
			set => Set("showEntryHeading", value);
		}

		public static bool UseExpandedTimelineStyle
		{
			get => Get<bool>("useExpandedTimelineStyle");
			set => Set("useExpandedTimelineStyle", value);
		}

		public static bool ShowDaysWithoutEntries
		{
			get => Get<bool>("showDaysWithoutEntries");
			set => Set("showDaysWithoutEntries", value);
		}

		public static bool TagsInTimeline
		{
			get => Get("tagsInTimeline", true);
			set => Set("tagsInTimeline", value);
		}

		public static bool IntegrateWeather
		{
			get => Get<bool>("integrateWeather");
			set => Set("integrateWeather", value);
		}

		public static bool IntegrateCameraRoll
		{
			get => Get<bool>("integrateCameraRoll");
			set => Set("integrateCameraRoll", value);
		}

		public static bool IntegrateSystemCalendar
		{
			get => Get<bool>("integrateSystemCalendar");
			set => Set("integrateSystemCalendar", value);
		}

		public static bool ShowWorkingHours
		{
			get => Get<bool>("showWorkingHours");
			set => Set("showWorkingHours", value);
		}

		public static bool ShowDaysOfTheYear
		{
			get => Get<bool>("pref_daysoftheyear");
			set => Set("pref_daysoftheyear", value);
		}

		public static bool OnThisDay
		{
			get => Get<bool>("onthisday");
			set => Set("onthisday", value);
		}

		public static bool ShowSyncNotification
		{
			get => Get("pref_showSyncNotification", true);
			set => Set("pref_showSyncNotification", value);
		}

		/// <summary>
		/// "#RRGGBB"; null means the dynamic colours of the system.
		/// </summary>
		public static string AccentColor
		{
			get => Get<string>("accentColor");
			set => Set("accentColor", value);
		}

		/// <summary>
		/// The weather preference's unit system: "metric" or "us" (written by the feed settings).
		/// </summary>
		public static string WeatherUnits => Get<string>("weatherUnits");

		/// <summary>
		/// Null means the system font.
		/// </summary>
		public static string FontFamily
		{
			get => Get<string>("fontFamily");
			set => Set("fontFamily", value);
		}

		public static int FontSize
		{
			get => GetListValue("pref_fontSize", DefaultFontSize);
			set => SetListValue("pref_fontSize", value);
		}

		/// <summary>
		/// 0 light, 1 dark, 2 follow the system.
		/// </summary>
		public static int Theme
		{
			get => GetListValue("pref_theme", DefaultTheme);
			set => SetListValue("pref_theme", value);
		}

		public static LoginMethod LoginMethod
		{
			get => (LoginMethod)GetListValue("pref_login_method", (int)LoginMethod.None);
			set => SetListValue("pref_login_method", (int)value);
		}

		/// <summary>
		/// 0 is the disabled template, which no stored template has as its id.
		/// </summary>
		public static int DefaultTemplateId
		{
			get => GetListValue("pref_defaultTemplate", 0);
			set => SetListValue("pref_defaultTemplate", value);
		}

		/// <summary>
		/// Until one is chosen, the first day of the week of the current culture.
		/// </summary>
		public static DayOfWeek FirstDayOfWeek
		{
			get => (DayOfWeek)GetListValue("pref_firstdayofweek", (int)Tools.CurrentCulture.DateTimeFormat.FirstDayOfWeek);
			set => SetListValue("pref_firstdayofweek", (int)value);
		}

		public static AttachmentCompression AttachmentCompression
		{
			get => (AttachmentCompression)GetListValue("pref_attachmentCompression", (int)AttachmentCompression.Standard);
			set => SetListValue("pref_attachmentCompression", (int)value);
		}

		public static ToastFrequency ToastFrequency
		{
			get => (ToastFrequency)GetListValue("pref_toastFrequency", (int)ToastFrequency.Never);
			set => SetListValue("pref_toastFrequency", (int)value);
		}

		/// <summary>
		/// The time of day of the daily reminder.
		/// </summary>
		public static TimeSpan DailyRemindingTime
		{
			get => Get("dailyRemindingTime", DefaultRemindingTime);
			set => Set("dailyRemindingTime", value);
		}

		/// <summary>
		/// The list's values are the enum's: "-1" is Disabled.
		/// </summary>
		public static SyncMode SyncMode
		{
			get => (SyncMode)GetListValue("pref_sync_mode", (int)SyncMode.Disabled);
			set => SetListValue("pref_sync_mode", (int)value);
		}

		public static AutoSync AutoSync
		{
			get => (AutoSync)GetListValue("pref_autoSync", (int)AutoSync.Enabled);
			set => SetListValue("pref_autoSync", (int)value);
		}

		#endregion

		#region App state

		/// <summary>
		/// Read past the cache on every call: the licence check writes this key itself.
		/// </summary>
		public static bool IsAppBought
		{
			get => SettingsHelper.GetSetting<bool>("isAppBought", null);
			set => SettingsHelper.SetSetting("isAppBought", value, null);
		}

		public static DateTimeOffset InstallationDate
		{
			get => Get<DateTimeOffset>("installationDate");
			private set => Set("installationDate", value);
		}

		/// <summary>
		/// 1 shows the first picture of an entry in lists.
		/// </summary>
		public static int EntryPreviewMode
		{
			get => Get("entryPreviewMode", 1);
			set => Set("entryPreviewMode", value);
		}

		public static ViewType DefaultView
		{
			get => (ViewType)Get<int>("defaultView");
			set => Set("defaultView", (int)value);
		}

		/// <summary>
		/// Whether the month calendar above the timeline is expanded.
		/// </summary>
		public static bool ShowCalendar
		{
			get => Get("showCalendar", true);
			set => Set("showCalendar", value);
		}

		public static TagSorting TagSorting
		{
			get => (TagSorting)Get<int>("tagSorting");
			set => Set("tagSorting", (int)value);
		}

		public static AddFoundGeotag AddFoundGeotag
		{
			get => (AddFoundGeotag)Get<int>("addFoundGeotag");
			set => Set("addFoundGeotag", (int)value);
		}

		/// <summary>
		/// Ids of the system calendars whose events are not shown; never null.
		/// </summary>
		public static string[] HiddenCalendars
		{
			get => Get("hiddenCalendars", new string[0]);
			set => Set("hiddenCalendars", value);
		}

		public static bool PitchBlackBackground
		{
			get => Get<bool>("pitchBlackBackground");
			set => Set("pitchBlackBackground", value);
		}

		public static bool SunriseSunset
		{
			get => Get<bool>("sunriseSunset");
			set => Set("sunriseSunset", value);
		}

		public static bool Lunarphase
		{
			get => Get<bool>("lunarphase");
			set => Set("lunarphase", value);
		}

		public static int StartupCount
		{
			get => Get<int>("startupCount");
			set => Set("startupCount", value);
		}

		public static int LastStartupPromptId
		{
			get => Get<int>("lastStartupPromptId");
			set => Set("lastStartupPromptId", value);
		}

		public static DateTimeOffset LastBackgroundTaskExecution
		{
			get => Get<DateTimeOffset>("lastBackgroundTaskExecution");
			set => Set("lastBackgroundTaskExecution", value);
		}

		public static bool ShowBlockedBackgroundTaskWarning
		{
			get => Get("showBlockedBackgroundTaskWarning", true);
			set => Set("showBlockedBackgroundTaskWarning", value);
		}

		public static DateTime LastOnThisDay
		{
			get => Get<DateTime>("lastOnThisDay");
			set => Set("lastOnThisDay", value);
		}

		public static bool ReviewPromptShown
		{
			get => Get<bool>("reviewPromptShown");
			set => Set("reviewPromptShown", value);
		}

		public static bool UnaskedReviewPromptShown
		{
			get => Get<bool>("unaskedReviewPromptShown");
			set => Set("unaskedReviewPromptShown", value);
		}

		public static bool RatingGiven
		{
			get => Get<bool>("ratingGiven");
			set => Set("ratingGiven", value);
		}

		public static bool CrossPlatformPromptShown
		{
			get => Get<bool>("crossPlatformPromptShown");
			set => Set("crossPlatformPromptShown", value);
		}

		public static bool CrossPromoLinkClicked
		{
			get => Get<bool>("crossPromoLinkClicked");
			set => Set("crossPromoLinkClicked", value);
		}

		public static bool MoreAppsShown
		{
			get => Get<bool>("moreAppsShown");
			set => Set("moreAppsShown", value);
		}

		public static bool BackupPromptShown
		{
			get => Get<bool>("backupPromptShown");
			set => Set("backupPromptShown", value);
		}

		#endregion

		#region Sync

		/// <summary>
		/// The signed-in cloud account; null when there is none.
		/// </summary>
		public static string CloudUser
		{
			get => Get<string>("cloudUser");
			set => Set("cloudUser", value);
		}

		public static bool SyncNotificationShown
		{
			get => Get<bool>("syncNotificationShown");
			set => Set("syncNotificationShown", value);
		}

		public static DateTimeOffset SyncedTimestamp_Dropbox
		{
			get => Get<DateTimeOffset>("syncedTimestamp_Dropbox");
			set => Set("syncedTimestamp_Dropbox", value);
		}

		public static DateTimeOffset SyncedTimestampCloud_Dropbox
		{
			get => Get<DateTimeOffset>("syncedTimestampCloud_Dropbox");
			set => Set("syncedTimestampCloud_Dropbox", value);
		}

		public static DateTimeOffset SyncedTimestamp_OneDrive
		{
			get => Get<DateTimeOffset>("syncedTimestamp_OneDrive");
			set => Set("syncedTimestamp_OneDrive", value);
		}

		public static DateTimeOffset SyncedTimestampCloud_OneDrive
		{
			get => Get<DateTimeOffset>("syncedTimestampCloud_OneDrive");
			set => Set("syncedTimestampCloud_OneDrive", value);
		}

		#endregion
	}
}
