/*
 * Reads the device calendar's event instances for a diary entry's day and turns them into
 * calendar-type diary events. Calendars listed in Settings.HiddenCalendars are left out through a
 * parameterised NOT IN clause. Each kept row supplies its event id, its title and its display
 * color as hex.
 */
using Android.App;
using Android.Content;
using Android.Database;
using Android.Provider;
using AndroidX.Fragment.App;
using MeltaRo;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using static MeltaRo.Tools;

namespace Diarium
{
	public static class CalendarHelper
	{
		private static string[] eventsProjection
			= new string[] { CalendarContract.Instances.EventId, CalendarContract.Instances.Begin, CalendarContract.Events.InterfaceConsts.Title, CalendarContract.Events.InterfaceConsts.DisplayColor, CalendarContract.Events.InterfaceConsts.AllDay };

		public static List<DiaryEvent> GetCalendarEvents( DiaryEntry entry )
		{
			List<DiaryEvent> events = new List<DiaryEvent>();
			// One "?" per hidden calendar, joined with commas: three hidden calendars give
			// "?,?,?", matched one to one with the selection arguments passed to Query.
			string placeholders = Settings.HiddenCalendars.Select( x => "?" ).DefaultIfEmpty( "" ).Aggregate( (x, y) => x + "," + y );
			long begin = entry.DiaryEntryId.Date.ToUnixTimeMilliseconds();
			// All-day instances start at UTC midnight, so their begin is compared with this value,
			// not with local midnight.
			long beginUTC = DateTime.SpecifyKind( entry.DiaryEntryId.Date, DateTimeKind.Utc ).ToUnixTimeMilliseconds();
			Android.Net.Uri.Builder builder = CalendarContract.Instances.ContentUri.BuildUpon();
			ContentUris.AppendId( builder, begin );
			ContentUris.AppendId( builder, begin + (long) TimeSpan.FromDays( 1 ).TotalMilliseconds );
			ICursor cursor = Android.App.Application.Context.ContentResolver.Query( builder.Build(), eventsProjection, "calendar_id NOT IN (" + placeholders + ")", Settings.HiddenCalendars, CalendarContract.Instances.DefaultSortOrder );

			if( cursor != null )
			{
				int eventIdIndex = cursor.GetColumnIndexOrThrow( CalendarContract.Instances.EventId );
				int beginIndex = cursor.GetColumnIndexOrThrow( CalendarContract.Instances.Begin );
				int titleIndex = cursor.GetColumnIndexOrThrow( CalendarContract.Events.InterfaceConsts.Title );
				int colorIndex = cursor.GetColumnIndexOrThrow( CalendarContract.Events.InterfaceConsts.DisplayColor );
				int allDayIndex = cursor.GetColumnIndexOrThrow( CalendarContract.Events.InterfaceConsts.AllDay );

				while( cursor.MoveToNext() )
				{
					long eventBegin = cursor.GetLong( beginIndex );
					string eventTitle = cursor.GetString( titleIndex );

					if( string.IsNullOrWhiteSpace( eventTitle ) ) continue;

					// The local-midnight window can overlap an all-day instance of a neighbouring
					// day. With the clock two hours ahead of UTC, the window opens at 22:00 UTC
					// the day before and catches that day's all-day events. Only one starting at
					// this date's UTC midnight is kept.
					if( cursor.GetInt( allDayIndex ) == 1 && eventBegin != beginUTC )
					{
						continue;
					}

					events.Add( new DiaryEvent( EventType.Calendar )
					{
						Link = cursor.GetInt( eventIdIndex ).ToString(),
						Content = eventTitle,
						Tag = MeltaRo.ColorConverters.ToSystemColor( Tools.FixCalendarColor( cursor.GetInt( colorIndex ) ) ).ToHex( false )
					} );
				}

				cursor.Close();
			}

			return events;
		}
	}
}
