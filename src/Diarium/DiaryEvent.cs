/*
 * Maps one entry-related event to a row of the SQLite "Events" table, linked to its entry by
 * DiaryEntryId, and derives the background colour, icon and display text from Type and Tag. Each
 * constructor call takes the next value of a process-wide counter as Id. CompareTo orders events
 * by Type and then by that construction order, which keeps events of the same type in the order
 * they were created when sorted.
 */
using System;

using SQLite;
using Android.Graphics;
using System.Threading;
using MeltaRo;

namespace Diarium
{
	[Table("Events")]
	[SQLite.PreserveAttribute(AllMembers = true)]
	public class DiaryEvent : IComparable<DiaryEvent>
	{
		static long safeInstanceCount;  //gets incremented by each construction of a DiaryEvent object; gives each instance a unique Id used to order events of the same type; using Interlocked to make it more thread-safe

		/// <summary>
		/// For example, two Weather events compare by Id, so the one constructed first sorts first.
		/// Events of different types compare by their EventType values.
		/// </summary>
		public int CompareTo(DiaryEvent other) => Type == other.Type ? (int)(Id - other.Id) : Type.CompareTo(other.Type);

		public DiaryEvent()
		{
			// Interlocked makes the increment atomic, so instances constructed on different
			// threads still get distinct Ids.
			Id = Interlocked.Increment(ref safeInstanceCount);
		}

		public DiaryEvent(EventType type) : this()	
		{
			Type = type;
		}

		[PrimaryKey, AutoIncrement]
		public long DiaryEventId { get; set; }

		[NotNull]
		public EventType Type { get; set; }

		[NotNull]
		public string Content { get; set; }

		public string Tag { get; set; }

		[NotNull]
		public DateTime DiaryEntryId { get; set; }

		internal long Id { get; private set; }
		internal string Link { get; set; }

		/// <summary>
		/// Calendar and WorkingHours events use their Tag as the colour string. The other listed
		/// types use fixed hex colours, and any other type falls back to white.
		/// </summary>
		public Color Background => Tools.GetColor(Type switch 
																			{
																				EventType.WorkingHours or EventType.Calendar => Tag,
																				EventType.Untappd => "#FFC000",
																				EventType.ToDo => "#0078D7",
																				EventType.Twitter => "#1CA1F1",
																				EventType.Facebook => "#1877F2",
																				EventType.Weather => "#E55632",
																				EventType.Strava => "#FC4C02",
																				EventType.Fitbit => "#14AFB9",
																				EventType.DaysOfTheYear => "#673AB7",
																				EventType.GoogleFit => "#0F9D58",
																				EventType.GitHub => "#181717",
																				EventType.Sun or EventType.Moon => "#5875F7",
																				_ => "#FFF"
																			});

		/// <summary>
		/// Does nothing when no link is set.
		/// </summary>
		public void OpenLink()
		{
			if (Link != null)
			{
				Tools.LaunchUri(Link);
			}
		}

		/// <summary>
		/// For Sun and Moon the Tag is placed in front of the content, separated by a space; every
		/// other type shows Content alone.
		/// </summary>
		public string ValueFormatted => Type switch
		{
			EventType.Sun or EventType.Moon => Tag + " " + Content,
			_ => Content
		};

		/// <summary>
		/// Drawable has no branch for Sun or Moon and throws for them, so this flag should be
		/// checked before Drawable is read.
		/// </summary>
		public bool HasIcon => Type != EventType.Moon && Type != EventType.Sun;

		public int MaxWidth => 1200;

		public int Drawable => Type switch
			{
				EventType.Calendar =>			Resource.Drawable.calendar,
				EventType.Twitter =>			Resource.Drawable.twitter,
				EventType.Facebook =>			Resource.Drawable.facebook,
				EventType.WorkingHours =>		Resource.Drawable.workingHours,
				EventType.Untappd =>			Resource.Drawable.untappd,
				EventType.Strava =>				Resource.Drawable.strava,
				EventType.Fitbit =>				Resource.Drawable.fitbit,
				EventType.ToDo =>				Resource.Drawable.onedrive,
				EventType.DaysOfTheYear =>		Resource.Drawable.dotys,
				EventType.GoogleFit =>			Resource.Drawable.googleFit,
				EventType.GitHub =>				Resource.Drawable.github,
				EventType.Weather => Tag switch
					{
						"clear-day"				=> Resource.Drawable.weather_01,
						"clear-night"			=> Resource.Drawable.weather_01,
						"rain"					=> Resource.Drawable.weather_rain,
						"snow"					=> Resource.Drawable.weather_snow,
						"sleet"					=> Resource.Drawable.weather_sleet,
						"wind"					=> Resource.Drawable.weather_wind,
						"fog"					=> Resource.Drawable.weather_fog,
						"cloudy"				=> Resource.Drawable.weather_cloudy,
						"partly-cloudy-night"	=> Resource.Drawable.weather_partlycloudy,
						"partly-cloudy-day"		=> Resource.Drawable.weather_partlycloudy,
						_ => Resource.Drawable.weather_01,
					},
				_ => throw new Exception("unknown event type " + Type)
			};
	}
}
