/*
 * Runs the app's periodic background work and manages its reminder, sync and on-this-day
 * notifications. ScheduleJob registers a persisted 30-minute job. Its OnStartJob records the run
 * time and checks the on-this-day notification, then checks the daily reminders and sync while the
 * app is not open. A day's notification ids are the number from Helper.ToNotificationId times ten
 * plus a suffix: 0 for the catch-up reminder about that day, 1 for that day's own reminder, 2 for
 * on-this-day. Reminders not yet due become alarms that broadcast to NotificationPublisher under
 * the same id.
 */
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Service.Notification;
using Java.Lang;
using Java.Util;
using MeltaRo;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using static MeltaRo.Tools;
using ColorConverters = MeltaRo.ColorConverters;
using Random = System.Random;

namespace Diarium
{
	[Service( Permission = "android.permission.BIND_JOB_SERVICE" )]
	public class PeriodicTask : JobService
	{
		public const int NotificationReminderId = 111;
		public const int NotificationGroupId = 222;
		public const string NotificationGroup = "DiariumNotificationGroup";

		public override bool OnStartJob( JobParameters param )
		{
			// Returning true below tells the scheduler the work goes on in this task; JobFinished
			// in the finally block ends it.
			Task.Run( async () =>
			{
				try
				{
					Settings.LastBackgroundTaskExecution = DateTimeOffset.Now;

					CheckOnThisDayNotifications();

					if( !App.IsAppOpen )
					{
						CheckReminderNotifications();

						// SyncManager.CheckSync runs on the main thread, and the task awaits it
						// before finishing the job.
						await MainThread.InvokeOnMainThreadAsync( SyncManager.CheckSync );
					}
				}
				finally
				{
					// false means the run is not rescheduled as a failure; the periodic schedule
					// keeps going. A step that throws still ends the run.
					JobFinished( param, false );
				}
			} );

			return true;
		}

		public override bool OnStopJob( JobParameters param )
		{
			// false: a job stopped early is not rescheduled.
			return false;
		}

		public static void ScheduleJob()
		{
			// Fixed job id 123, so scheduling again replaces the existing job rather than adding
			// one. 30 * 60 * 1000 ms is 30 minutes, and persisting keeps the job across reboots.
			JobInfo jobInfo = new JobInfo.Builder(
				123,
				new ComponentName( Application.Context, Class.FromType( typeof( PeriodicTask ) ) ) )
				.SetPeriodic( 30 * 60 * 1000 )
				.SetRequiredNetworkType( NetworkType.Any )
				.SetPersisted( true )
				.Build();

			JobScheduler jobScheduler = Application.Context.GetSystemService( Context.JobSchedulerService ) as JobScheduler;
			jobScheduler.Schedule( jobInfo );
		}

		public static void ShowSyncReminderNotification( SyncStatus syncStatus )
		{
			Context context = Application.Context;

			// DownloadPending picks the download text and any other status picks the upload text.
			string message = Tools.GetString(
				syncStatus == SyncStatus.DownloadPending
					? Resource.String.reminder_download_message
					: Resource.String.reminder_upload_message
			);

			Notification notification = new AndroidX.Core.App.NotificationCompat.Builder( context, Helper.SYNC_NOTIFICATION_CHANNEL_ID )
				.SetAutoCancel( true )
				.SetSubText( Tools.GetString( Resource.String.notification_title_sync ) )
				.SetContentText( message )
				.SetContentIntent( MainActivity.GetStackBuilder( context ).GetPendingIntent( NotificationReminderId, (int)PendingIntentFlags.Immutable ) )
				.SetStyle( new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText( message ).SetSummaryText( Tools.GetString( Resource.String.notification_title_sync ) ) )
				.SetLargeIcon( Tools.GetBitmap( Resource.Drawable.ic_sync ) )
				.SetSmallIcon( Resource.Drawable.ic_notification )
				.SetGroup( NotificationGroup )
				.SetGroupAlertBehavior( AndroidX.Core.App.NotificationCompat.GroupAlertChildren )
				.Build();

			// Channel and group summary are ensured first, so the notification lands in an
			// existing channel and group.
			Helper.EnsureNotificationChannel();
			EnsureGroupNotification();
			Helper.NotificationManager.Notify( NotificationReminderId, notification );
		}

		public static void CheckReminderNotifications( bool showOnlyOnceNotification = false )
		{
			DateTime todayAtMidnight = DateTime.Today;
			DateTime yesterdayAtMidnight = todayAtMidnight.AddDays( -1 );
			// todayId is today's own reminder. yesterdayId is the catch-up reminder about
			// yesterday, and yesterdayId + 1 is yesterday's own reminder.
			int todayId = int.Parse( Helper.ToNotificationId( todayAtMidnight ) ) * 10 + 1;
			int yesterdayId = int.Parse( Helper.ToNotificationId( yesterdayAtMidnight ) ) * 10;

			bool hasEntryYesterday = DatabaseHelper.HasEntryAtDate( yesterdayAtMidnight );
			bool hasEntryToday = DatabaseHelper.HasEntryAtDate( todayAtMidnight );

			List<StatusBarNotification> activeDiariumNotifications
				= Helper.NotificationManager.GetActiveNotifications()?.ToList()
				?? new List<StatusBarNotification>();

			// Removes reminders left from older days: nine-digit ids ending in 0 or 1 other than
			// the three current ones. The fixed ids 111 and 222 and on-this-day ids ending in 2
			// are left alone.
			foreach( var notification in
				activeDiariumNotifications.Where( n =>
					n.Id != todayId && n.Id != yesterdayId && n.Id != ( yesterdayId + 1 )
					&& n.Id.ToString().Length == 9 && ( n.Id % 10 == 0 || n.Id % 10 == 1 )
				).ToList()
			)
			{
				CancelNotification( notification.Id );
				// Keeps the local list in step with what is still shown, for the active checks
				// below.
				activeDiariumNotifications.Remove( notification );
			}

			if( hasEntryYesterday )
			{
				CancelNotification( yesterdayId );
				CancelNotification( yesterdayId + 1 );
			}

			if( hasEntryToday )
			{
				// Also cancels today's pending alarm, so a scheduled reminder does not fire once
				// an entry exists.
				CancelNotification( todayId, true );
			}

			if( Settings.ToastFrequency == ToastFrequency.Never )
			{
				return;
			}

			DateTime todaysReminderTime = todayAtMidnight + Settings.DailyRemindingTime;

			if( Settings.ToastFrequency == ToastFrequency.OnceADate )
			{
				// Once a day: past today's reminder time, nothing is posted or scheduled unless
				// showOnlyOnceNotification is set, so later runs do not repost a dismissed
				// reminder.
				if( DateTime.Now > todaysReminderTime && !showOnlyOnceNotification )
				{
					return;
				}
			}

			bool todayNotificationActive = activeDiariumNotifications.Any( x => x.Id == todayId );
			bool yesterdayNotificationActive = activeDiariumNotifications.Any( x => x.Id == yesterdayId || x.Id == ( yesterdayId + 1 ) );

			// Only the UntilEntered mode reminds about a missed yesterday.
			if( !hasEntryYesterday && !yesterdayNotificationActive && Settings.ToastFrequency == ToastFrequency.UntilEntered )
			{
				ShowReminderNotification( yesterdayId, yesterdayAtMidnight );
			}

			if( !hasEntryToday && !todayNotificationActive )
			{
				ShowReminderNotification( todayId, todaysReminderTime );
			}
		}

		public static void ShowReminderNotification( int notificationId, DateTime date )
		{
			// A date already past is posted now. Otherwise an alarm is set for today at the daily
			// reminding time under the same id.
			if( date < DateTime.Now )
			{
				Context context = Application.Context;
				// The request code is the notification id, so each reminder keeps its own
				// PendingIntent, which opens the details screen for date.
				PendingIntent resultPendingIntent = MainActivity.GetStackBuilder( context ).AddNextIntent( DetailsActivity.GetIntent( date ) ).GetPendingIntent( notificationId, (int)PendingIntentFlags.Immutable );

				Bitmap icon = GetBitmap( Resource.Drawable.ic_notification_date );
				string dayNumber = date.Day.ToString();

				Rect textBounds = new Rect();
				Paint textPaint = new Paint{
					AntiAlias = true,
					TextSize = 60
				};
				textPaint.SetTypeface( Typeface.Create( FontDownloadHelper.CurrentTypeface, TypefaceStyle.Bold ) );
				textPaint.GetTextBounds( dayNumber, 0, dayNumber.Length, textBounds );
				Canvas canvas = new Canvas( icon );
				// Centers the day number horizontally: an icon width of 100, text width of 40 and
				// bounds left of 2 give x = 50 - 20 - 2 = 28. Vertically the text is centered on
				// 1/1.7, about 59 %, of the icon height.
				canvas.DrawText( dayNumber, icon.Width / 2 - textBounds.Width() / 2f - textBounds.Left, icon.Height / 1.7f + textBounds.Height() / 2f - textBounds.Bottom, textPaint );

				Notification notification = new AndroidX.Core.App.NotificationCompat.Builder( context, Helper.REMINDER_NOTIFICATION_CHANNEL_ID )
					.SetAutoCancel( true )
					.SetContentIntent( resultPendingIntent )
					.SetContentTitle( Helper.GetRandomPrompt() )
					.SetContentText( date.ToLongDateStringFixed() )
					.SetSmallIcon( Resource.Drawable.ic_notification )
					.SetLargeIcon( icon )
					.SetGroup( NotificationGroup )
					.SetGroupAlertBehavior( AndroidX.Core.App.NotificationCompat.GroupAlertChildren )
					.Build();

				Helper.EnsureNotificationChannel();
				EnsureGroupNotification();
				Helper.NotificationManager.Notify( notificationId, notification );
			}
			else
			{
				ScheduleNotification( notificationId, Settings.DailyRemindingTime );
			}
		}

		public static void CheckOnThisDayNotifications( bool force = false )
		{
			// Runs at most once per day unless forced. The day is recorded before any work, so a
			// run that fails later is not retried that day.
			if( !force && Settings.LastOnThisDay == DateTime.Today )
			{
				return;
			}

			Settings.LastOnThisDay = DateTime.Today;

			int notificationId = int.Parse( Helper.ToNotificationId( DateTime.Today ) ) * 10 + 2;
			// Clears today's on-this-day notification and alarm first, so a forced run or a
			// disabled setting leaves none behind.
			CancelNotification( notificationId, true );

			if( !Settings.OnThisDay )
			{
				return;
			}

			DiaryEntry onThisDayEntry = DatabaseHelper.GetOnThisDayEntry( DateTime.Today );

			if( onThisDayEntry == null )
			{
				return;
			}

			// Posts now from noon on. Earlier runs set an alarm for today at 12:00.
			if( force || DateTime.Now.TimeOfDay >= TimeSpan.FromHours( 12 ) )
			{
				ICharSequence contentText = onThisDayEntry.Html;

				Context context = Application.Context;
				PendingIntent resultPendingIntent = MainActivity.GetStackBuilder( context )
					.AddNextIntent( new Intent( context, typeof( EntryListActivity ) ).PutExtra( "onThisDayDate", DateTime.Today.Ticks ) )
					.GetPendingIntent( notificationId, (int)PendingIntentFlags.Immutable );
				AndroidX.Core.App.NotificationCompat.Builder notification
					= new AndroidX.Core.App.NotificationCompat.Builder( context, Helper.ONTHISDAY_NOTIFICATION_CHANNEL_ID )
					.SetAutoCancel( true )
					.SetContentIntent( resultPendingIntent )
					.SetSmallIcon( Resource.Drawable.ic_notification )
					.SetContentText( contentText );

				// With a visible header, the entry heading becomes the title and the label with
				// the entry date moves to the subtext.
				if( onThisDayEntry.HeaderVisible )
				{
					notification.SetSubText(
						Tools.GetString( Resource.String.notification_title_on_this_day_header )
						+ ": "
						+ onThisDayEntry.DiaryEntryId.ToShortDateString()
					).SetContentTitle( onThisDayEntry.Heading );
				}
				else
				{
					notification.SetContentTitle(
						Tools.GetString( Resource.String.notification_title_on_this_day_header )
						+ ": "
						+ onThisDayEntry.DiaryEntryId.ToShortDateString()
					);
				}

				// The first image media becomes a big picture; entries without one show their full
				// text instead.
				DiaryMedia image = onThisDayEntry.Media.Find( x => x.Type == MediaType.Image );

				if( image != null )
				{
					Bitmap bitmap = BitmapFactory.DecodeByteArray( image.Data, 0, image.Data.Length );

					notification.SetStyle( new AndroidX.Core.App.NotificationCompat.BigPictureStyle()
						.BigPicture( bitmap ) );
				}
				else
				{
					notification.SetStyle( new AndroidX.Core.App.NotificationCompat.BigTextStyle().BigText( contentText ) );
				}

				Helper.EnsureNotificationChannel();
				// Posted without a group, so no group summary is ensured here.
				Helper.NotificationManager.Notify( notificationId, notification.Build() );
			}
			else
			{
				ScheduleNotification( notificationId, TimeSpan.FromHours( 12 ) );
			}
		}

		/// <summary>
		/// async void: callers go on before the group cleanup below runs. The alarm is cancelled
		/// before that, so an alarm that the caller sets next stays.
		/// </summary>
		public static async void CancelNotification( int id, bool cancelScheduled = false )
		{
			Helper.NotificationManager.Cancel( id );

			if( cancelScheduled )
			{
				( Application.Context.GetSystemService( Context.AlarmService ) as AlarmManager ).Cancel( GetPendingIntent( id ) );
			}

			if( Build.VERSION.SdkInt >= BuildVersionCodes.N )
			{
				// The 10 ms pause gives the cancel above time to appear in the active list read
				// next.
				await Task.Delay( 10 ).ConfigureAwait( false );
				StatusBarNotification[] activeNotifications = Helper.NotificationManager.GetActiveNotifications();

				// Cancels each grouped notification that is the only active one with its group
				// key, such as a summary left after its last child went.
				foreach( StatusBarNotification notification in activeNotifications.Where( x => x.IsGroup && activeNotifications.All( y => x.Id == y.Id || y.GroupKey != x.GroupKey ) ) )
				{
					Helper.NotificationManager.Cancel( notification.Id );
				}
			}
		}

		public static void ScheduleNotification( int notificationId, TimeSpan time )
		{
			// Today plus time, in epoch milliseconds; RtcWakeup wakes the device. Setting an alarm
			// with the same PendingIntent replaces an earlier one for this id.
			long notificationTimestamp = ToUnixTimeMilliseconds( DateTime.Today + time );
			( Application.Context.GetSystemService( Context.AlarmService ) as AlarmManager ).Set( AlarmType.RtcWakeup, notificationTimestamp, GetPendingIntent( notificationId ) );
		}

		private static PendingIntent GetPendingIntent( int notificationId )
		{
			Context context = Application.Context;

			Intent notificationPublisher = new Intent( context, typeof( NotificationPublisher ) );
			notificationPublisher.PutExtra( NotificationPublisher.NOTIFICATION_ID, notificationId );

			// Using notificationId as the request code makes calls with the same id return
			// matching PendingIntents, which lets AlarmManager.Cancel find the alarm set by
			// ScheduleNotification.
			return PendingIntent.GetBroadcast( context, notificationId, notificationPublisher, PendingIntentFlags.Immutable );
		}

		public static void EnsureGroupNotification()
		{
			// Group summaries are posted only from Android 7.0 (API 24) on.
			if( Build.VERSION.SdkInt < BuildVersionCodes.N ) return;

			Context context = Application.Context;
			AndroidX.Core.App.NotificationCompat.Builder notificationGroup = new AndroidX.Core.App.NotificationCompat.Builder(
				context,
				Helper.REMINDER_NOTIFICATION_CHANNEL_ID
			)
				.SetGroupSummary( true )
				.SetGroup( NotificationGroup )
				.SetGroupAlertBehavior( AndroidX.Core.App.NotificationCompat.GroupAlertChildren )
				.SetAutoCancel( true )
				.SetSound( null )
				.SetSmallIcon( Resource.Drawable.ic_notification )
				.SetContentIntent( MainActivity.GetStackBuilder( context ).GetPendingIntent( NotificationGroupId, (int)PendingIntentFlags.Immutable ) );
			// With the fixed id 222, a repost updates the single summary instead of adding
			// another; it makes no sound, and alerts go to its children.
			Helper.NotificationManager.Notify( NotificationGroupId, notificationGroup.Build() );
		}
	}
}
