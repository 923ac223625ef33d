// Stand-in for Android's notifications, pending intents and alarms (android.app, android.service.notification,
// AndroidX Core's NotificationCompat and TaskStackBuilder): nothing is shown; the device lists what was posted
// and the alarms set, can tap a notification, and fires an alarm when its clock reaches it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// NotificationManager and AlarmManager keep posted notifications, created channels and set
    /// alarms in static lists that all their instances share, each guarded by a lock. A tapped
    /// notification or a due alarm reaches the app by sending its PendingIntent. That PendingIntent
    /// either sends a broadcast or starts its activities through the platform
    /// TaskStackBuilder.Start, as the pending intents of both builders do.
    /// </summary>
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    /// <summary>A notification as the builder made it.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string SubText { get; internal set; }
        public string BigText { get; internal set; }
        public string SummaryText { get; internal set; }
        public Bitmap Picture { get; internal set; }
        public Bitmap LargeIcon { get; internal set; }
        public int SmallIcon { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public string Group { get; internal set; }
        public bool GroupSummary { get; internal set; }
        public int GroupAlertBehavior { get; internal set; }
        public Android.Net.Uri Sound { get; internal set; }

        public override string ToString() => string.Join(" | ", new[] { Title, Text, SubText }.Where(s => !string.IsNullOrEmpty(s)));
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public Android.Net.Uri Sound { get; private set; } = Android.Net.Uri.Parse("content://settings/system/notification_sound");

        /// <summary>
        /// The audio attributes are ignored in this stub, unlike Android, which keeps them on the
        /// channel.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, Android.Media.AudioAttributes audioAttributes) => Sound = sound;
    }

    /// <summary>The status bar: the notifications posted and not cancelled, and the channels made.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly List<Android.Service.Notification.StatusBarNotification> active = new List<Android.Service.Notification.StatusBarNotification>();
        private static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

        internal NotificationManager() { }

        /// <summary>The notifications on the status bar, oldest first.</summary>
        public static IList<Android.Service.Notification.StatusBarNotification> Active { get { lock (active) { return active.ToList(); } } }

        public void Notify(int id, Notification notification)
        {
            lock (active)
            {
                active.RemoveAll(n => n.Id == id);
                active.Add(new Android.Service.Notification.StatusBarNotification(id, notification));
            }
            Host.Raise("notification " + id + ": " + notification);
        }

        public void Cancel(int id)
        {
            lock (active)
            {
                active.RemoveAll(n => n.Id == id);
            }
        }

        public void CancelAll()
        {
            lock (active)
            {
                active.Clear();
            }
        }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (active)
            {
                return active.ToArray();
            }
        }

        public NotificationChannel GetNotificationChannel(string channelId)
        {
            lock (channels)
            {
                return channels.TryGetValue(channelId, out var c) ? c : null;
            }
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (channels)
            {
                // A channel whose id already exists is kept as it was here, unlike Android, which
                // updates the name and description of an existing channel.
                channels.TryAdd(channel.Id, channel);
            }
        }

        /// <summary>What a tap on the notification does: sends its content intent, and removes it when it auto-cancels.</summary>
        public static void Tap(int id)
        {
            Android.Service.Notification.StatusBarNotification n;
            lock (active)
            {
                n = active.FirstOrDefault(x => x.Id == id);
                if (n != null && n.Notification.AutoCancel)
                {
                    active.Remove(n);
                }
            }
            if (n == null)
            {
                throw new ArgumentException("No notification " + id);
            }
            n.Notification.ContentIntent?.Send();
        }
    }

    /// <summary>An intent the app hands to the system to be sent later: start activities, or a broadcast.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private enum Kind { Activities, Broadcast }

        private readonly Kind kind;
        private readonly Context context;
        private readonly Intent[] intents;

        private PendingIntent(Kind kind, Context context, int requestCode, Intent[] intents, PendingIntentFlags flags)
        {
            this.kind = kind;
            this.context = context;
            RequestCode = requestCode;
            this.intents = intents;
            Flags = flags;
        }

        public int RequestCode { get; }
        public PendingIntentFlags Flags { get; }

        /// <summary>The intent that is sent (the last, for a stack of activities).</summary>
        public Intent Intent => intents.Last();

        /// <summary>
        /// Every call makes a new pending intent here, unlike Android, which returns the existing
        /// matching one, and returns null for NoCreate when there is none.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Activities, context, requestCode, new[] { new Intent(intent) }, flags);

        public static PendingIntent GetActivities(Context context, int requestCode, Intent[] intents, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Activities, context, requestCode, intents.Select(i => new Intent(i)).ToArray(), flags);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(Kind.Broadcast, context, requestCode, new[] { new Intent(intent) }, flags);

        public void Send() => Send(null);

        /// <summary>Sends the intent; a mutable one first takes the extras and data of fillIn.</summary>
        public void Send(Intent fillIn)
        {
            var toSend = intents.Select(i => new Intent(i)).ToArray();
            // Only extras and data are filled in here, unlike Android's Intent.fillIn, which also
            // fills an empty action, type, categories and more.
            if (fillIn != null && Flags.HasFlag(PendingIntentFlags.Mutable))
            {
                var last = toSend.Last();
                if (fillIn.Extras != null)
                {
                    last.PutExtras(fillIn.Extras);
                }
                if (last.Data == null && fillIn.Data != null)
                {
                    last.Data = fillIn.Data;
                }
            }
            if (kind == Kind.Broadcast)
            {
                context.SendBroadcast(toSend[0]);
                return;
            }
            TaskStackBuilder.Start(context, toSend);
        }

        /// <summary>Whether two pending intents are the same to the system: same kind, request code and intent (extras aside).</summary>
        internal bool SameAs(PendingIntent other)
        {
            if (other.kind != kind || other.RequestCode != RequestCode)
            {
                return false;
            }
            Intent a = Intent, b = other.Intent;
            // Unlike Android's Intent.filterEquals, this does not compare the intent's package or
            // the component's package.
            return a.Action == b.Action && Equals(a.Data, b.Data) && a.Type == b.Type && a.Component?.ClassName == b.Component?.ClassName
                && a.Categories.OrderBy(c => c).SequenceEqual(b.Categories.OrderBy(c => c));
        }

        public override string ToString() => (kind == Kind.Broadcast ? "broadcast " : "start ") + Intent;
    }

    /// <summary>A back stack of activities to start at once (the platform's own builder).</summary>
    public class TaskStackBuilder : Java.Lang.Object
    {
        private readonly Context context;
        private readonly List<Intent> intents = new List<Intent>();

        private TaskStackBuilder(Context context) { this.context = context; }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>
        /// An empty stack is not rejected here, unlike Android, which throws IllegalStateException
        /// from getPendingIntent.
        /// </summary>
        public PendingIntent GetPendingIntent(int requestCode, PendingIntentFlags flags) => PendingIntent.GetActivities(context, requestCode, intents.ToArray(), flags);

        public void StartActivities() => Start(context, intents);

        /// <summary>Starts a stack of activities as a new task, bottom first.</summary>
        internal static void Start(Context context, IList<Intent> intents)
        {
            if (intents.Count == 0)
            {
                throw new Java.Lang.IllegalStateException("No intents added to TaskStackBuilder; cannot startActivities");
            }
            var toStart = intents.Select(i => new Intent(i)).ToArray();
            toStart[0].AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            foreach (var intent in toStart)
            {
                context.StartActivity(intent);
            }
        }
    }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    /// <summary>The alarms the app set; the device lists them and fires those that its clock reached.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        public sealed class Alarm
        {
            internal Alarm(AlarmType type, long triggerAtMillis, PendingIntent operation)
            {
                Type = type;
                TriggerAtMillis = triggerAtMillis;
                Operation = operation;
            }

            public AlarmType Type { get; }
            public long TriggerAtMillis { get; }
            public PendingIntent Operation { get; }
            public DateTimeOffset Time => DateTimeOffset.FromUnixTimeMilliseconds(TriggerAtMillis).ToLocalTime();
            public override string ToString() => Time.ToString("yyyy-MM-dd HH:mm") + ": " + Operation;
        }

        private static readonly List<Alarm> alarms = new List<Alarm>();

        internal AlarmManager() { }

        /// <summary>The alarms set and not yet fired or cancelled.</summary>
        public static IList<Alarm> Alarms { get { lock (alarms) { return alarms.ToList(); } } }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.SameAs(operation));
                alarms.Add(new Alarm(type, triggerAtMillis, operation));
            }
            Host.Raise("alarm set: " + alarms.Last());
            // An alarm whose time has passed goes off at once, as on a device.
            FireDue(DateTimeOffset.Now);
        }

        public void Cancel(PendingIntent operation)
        {
            lock (alarms)
            {
                alarms.RemoveAll(a => a.Operation.SameAs(operation));
            }
        }

        /// <summary>Fires an alarm as its time came: removes it and sends its intent.</summary>
        public static void Fire(Alarm alarm)
        {
            lock (alarms)
            {
                if (!alarms.Remove(alarm))
                {
                    return;
                }
            }
            alarm.Operation.Send();
        }

        /// <summary>Fires every alarm due at the given time, earliest first; whether any was due.</summary>
        public static bool FireDue(DateTimeOffset now)
        {
            // Only Rtc and RtcWakeup alarms ever fire in this stub, so elapsed-realtime alarms
            // stay listed until cancelled, unlike on Android.
            var due = Alarms.Where(a => a.Type is AlarmType.Rtc or AlarmType.RtcWakeup && a.Time <= now).OrderBy(a => a.TriggerAtMillis).ToList();
            foreach (var alarm in due)
            {
                Fire(alarm);
            }
            return due.Count > 0;
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        internal StatusBarNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
            PostTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        public int Id { get; }
        public Android.App.Notification Notification { get; }
        public string PackageName => Host.PackageName;
        public long PostTime { get; }

        /// <summary>Whether the notification belongs to a group of the app's.</summary>
        public bool IsGroup => Notification.Group != null;

        /// <summary>The key the system groups by: the app's group, or the notification alone.</summary>
        public string GroupKey => Notification.Group != null ? "0|" + PackageName + "|g:" + Notification.Group : "0|" + PackageName + "|" + Id + "|null|0";
    }
}

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public const int GroupAlertAll = 0;
        public const int GroupAlertSummary = 1;
        public const int GroupAlertChildren = 2;

        public abstract class Style : Java.Lang.Object
        {
            internal abstract void Apply(Android.App.Notification notification);
        }

        public class BigTextStyle : Style
        {
            private string bigText;
            private string summary;

            public BigTextStyle BigText(string text) { bigText = text; return this; }
            public BigTextStyle BigText(Java.Lang.ICharSequence text) => BigText(text?.ToString());
            public BigTextStyle SetSummaryText(string text) { summary = text; return this; }

            internal override void Apply(Android.App.Notification notification)
            {
                notification.BigText = bigText;
                notification.SummaryText = summary;
            }
        }

        public class BigPictureStyle : Style
        {
            private Bitmap picture;

            public BigPictureStyle BigPicture(Bitmap bitmap) { picture = bitmap; return this; }

            internal override void Apply(Android.App.Notification notification) => notification.Picture = picture;
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Android.App.Notification n = new Android.App.Notification();
            private Style style;

            public Builder(Context context, string channelId) { n.ChannelId = channelId; }

            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentTitle(Java.Lang.ICharSequence title) => SetContentTitle(title?.ToString());
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetContentText(Java.Lang.ICharSequence text) => SetContentText(text?.ToString());
            public Builder SetSubText(string text) { n.SubText = text; return this; }
            public Builder SetContentIntent(Android.App.PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetStyle(Style s) { style = s; return this; }
            public Builder SetLargeIcon(Bitmap icon) { n.LargeIcon = icon; return this; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetGroup(string groupKey) { n.Group = groupKey; return this; }
            public Builder SetGroupSummary(bool isGroupSummary) { n.GroupSummary = isGroupSummary; return this; }
            public Builder SetGroupAlertBehavior(int groupAlertBehavior) { n.GroupAlertBehavior = groupAlertBehavior; return this; }
            public Builder SetSound(Android.Net.Uri sound) { n.Sound = sound; return this; }

            /// <summary>
            /// Each call applies the style to the same Notification and returns it, unlike
            /// AndroidX, which builds a new one each time.
            /// </summary>
            public Android.App.Notification Build()
            {
                style?.Apply(n);
                return n;
            }
        }
    }

    /// <summary>A back stack of activities to start at once, from a notification or a widget.</summary>
    public class TaskStackBuilder : Java.Lang.Object
    {
        private readonly Context context;
        private readonly List<Intent> intents = new List<Intent>();

        private TaskStackBuilder(Context context) { this.context = context; }

        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            intents.Add(nextIntent);
            return this;
        }

        /// <summary>
        /// As in the platform builder, an empty stack is not rejected here, unlike AndroidX, which
        /// throws IllegalStateException.
        /// </summary>
        public Android.App.PendingIntent GetPendingIntent(int requestCode, int flags) =>
            Android.App.PendingIntent.GetActivities(context, requestCode, intents.ToArray(), (Android.App.PendingIntentFlags)flags);

        public void StartActivities() => Android.App.TaskStackBuilder.Start(context, intents);
    }
}
