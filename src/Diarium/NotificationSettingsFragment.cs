/*
 * Builds the notification settings screen from an XML resource and writes each preference change
 * straight into Settings. The reminder time is edited with a Material time picker, and the
 * preference summary is updated to match.
 */
using System;
using Android.OS;
using AndroidX.Preference;
using MeltaRo;

namespace Diarium
{
    public class NotificationSettingsFragment : PreferenceFragmentCompat
    {
        public override void OnCreatePreferences(Bundle savedInstanceState, string rootKey)
        {
            AddPreferencesFromResource(Resource.Xml.notifPreferences);

            // toast frequency
            ListPreference toastFrequencyPref = FindPreference("pref_toastFrequency") as ListPreference;
            toastFrequencyPref.PreferenceChange += (s, e) =>
            {
                // ListPreference values are strings, so the value is parsed to an int and cast to
                // ToastFrequency. A value that is not numeric would make int.Parse throw.
                Settings.ToastFrequency = (ToastFrequency)int.Parse((string)e.NewValue);
            };

            // reminding time
            Preference remindingTimePref = FindPreference("pref_remindingTime");
            // Today's date plus the stored TimeSpan gives a DateTime that can be formatted as a
            // clock time for the summary.
            remindingTimePref.Summary = (DateTime.Today + Settings.DailyRemindingTime).ToShortTimeStringFixed();
            remindingTimePref.PreferenceClick += (s, e) =>
            {
                // The picker opens at the saved hour and minute. It uses a 24-hour or 12-hour
                // clock to match Tools.Is24hFormat.
                var picker = new Google.Android.Material.TimePicker.MaterialTimePicker.Builder()
                    .SetTitleText(Resource.String.dailyReminding)
                    .SetTimeFormat(Tools.Is24hFormat ? Google.Android.Material.TimePicker.TimeFormat.Clock24h : Google.Android.Material.TimePicker.TimeFormat.Clock12h)
                    .SetHour(Settings.DailyRemindingTime.Hours)
                    .SetMinute(Settings.DailyRemindingTime.Minutes)
                    .Build();

                picker.AddOnPositiveButtonClickListener(new DefaultClickListener(() =>
                {
                    // Seconds are always stored as 0. The summary is refreshed here because the
                    // picker result does not go through a preference change event.
                    Settings.DailyRemindingTime = new TimeSpan(picker.Hour, picker.Minute, 0);
                    remindingTimePref.Summary = (DateTime.Today + Settings.DailyRemindingTime).ToShortTimeStringFixed();
                }));

                picker.Show(Activity.SupportFragmentManager, picker.ToString());
            };

            // sync notifications
            SwitchPreferenceCompat syncNotification = FindPreference("pref_showSyncNotification") as SwitchPreferenceCompat;
            syncNotification.PreferenceChange += (s, e) =>
            {
                Settings.ShowSyncNotification = (bool)e.NewValue;
            };

            // on this day
            SwitchPreferenceCompat onThisDay = FindPreference("onthisday") as SwitchPreferenceCompat;
            onThisDay.PreferenceChange += (s, e) =>
            {
                Settings.OnThisDay = (bool)e.NewValue;
                // The setting is written before the check runs, so CheckOnThisDayNotifications
                // sees the new value.
                PeriodicTask.CheckOnThisDayNotifications(true);
            };
        }
    }
}
