/*
 * Two broadcast receivers pass intents on into the app: one hands a dated working-hours bundle to
 * a DetailsActivity in the foreground, and the other sends alarm notifications to the periodic
 * notification checks, chosen by notification ID.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Xamarin.Essentials;
using Configuration = Android.Content.Res.Configuration;
using Path = System.IO.Path;
using Bundle = Android.OS.Bundle;

namespace Diarium {
[BroadcastReceiver (Exported = true)]
[IntentFilter (new []{"zenvafen.Diarium.RECEIVE_WORKINGHOURS"})]
public class WorkingHoursReceiver : BroadcastReceiver {
    public override void OnReceive(Context context, Intent intent) {
        // Only an exact yyyyMMdd date parsed with the invariant culture is accepted; a missing or
        // malformed extra drops the broadcast.
        if (DateTime.TryParseExact(intent.GetStringExtra("Date"), "yyyyMMdd",
                                   CultureInfo.InvariantCulture, DateTimeStyles.None, out var dateTime)) {
            if (Platform.CurrentActivity is DetailsActivity activity) {
                // The date is removed so that the forwarded extras hold only the remaining values.
                intent.RemoveExtra("Date");
                activity.ReceiveWorkingHours (dateTime, intent.Extras);
            }
        }
    }
}

[BroadcastReceiver]
public class NotificationPublisher : BroadcastReceiver {
    public static string NOTIFICATION_ID = "notification-id";

    public override void OnReceive(Context context, Intent intent) {
        // IDs with remainder 2 modulo 10 run the on-this-day check; every other ID, including the
        // default 0 when the extra is absent, runs the reminder check.
        if (intent.GetIntExtra(NOTIFICATION_ID, 0) % 10 == 2) PeriodicTask.CheckOnThisDayNotifications(true);
        else PeriodicTask.CheckReminderNotifications(true);
    }
}}
