/*
 * Drives a scrolling month calendar in a RecyclerView. WeekStarts is a flat, statically shared
 * list in which each month adds a default DateTime that marks its header, followed by the start
 * date of each week row. A first row that begins before the month's 1st carries one extra tick as
 * a flag. CalendarAdapter builds and extends this list, and CalendarDayHolder binds a row as seven
 * CalendarDayView tiles. Each tile reads WeekStarts and the per-month entry cache Items directly
 * to find its date, whether it lies outside the month, and which preview to show.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.CardView.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Bumptech.Glide.Request;
using Google.Android.Material.Card;
using Google.Android.Material.Elevation;
using Google.Android.Material.FloatingActionButton;
using MeltaRo;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using static MeltaRo.Tools;
using Color = Android.Graphics.Color;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Diarium
{
	public class CalendarAdapter : RecyclerView.Adapter, ICalendarListAdapter
	{
		public static Color tileColor;
		public static Color tileColorDisabled;
		private const int LOADING_COUNT = 3;

		/// <summary>
		/// Entries keyed by month start, filled lazily by CalendarDayView.BindDay; removing a key
		/// forces a new database read on the next bind.
		/// </summary>
		public static Dictionary<DateTime, List<DiaryEntry>> Items = new Dictionary<DateTime, List<DiaryEntry>>();
		public static List<DateTime> WeekStarts = new List<DateTime>();
		private RequestManager glide;
		private Action<CalendarDayView> onClick;
		private Action<CalendarDayView> onLongClick;

		public int LoadingThreshold => 25;

		public CalendarAdapter( Fragment fragment, Action<CalendarDayView> onClick, Action<CalendarDayView> onLongClick )
		{
			Items.Clear();
			WeekStarts.Clear();
			glide = Glide.With( fragment );
			this.onClick = onClick;
			this.onLongClick = onLongClick;

			// With insertBefore false, the first month added is the one after the given date, so
			// the 40 months run from 19 before the current month to 20 after it.
			AddMonths( DateTime.Today.AddMonths( -20 ), false, 40 );

			Color bg = Color.ParseColor( Helper.IsDarkTheme ? "#282828" : "#FFFFFF" );
			ElevationOverlayProvider overlayProvider = new ElevationOverlayProvider( fragment.Activity );
			tileColor = new Color( overlayProvider.CompositeOverlay( bg, DpToPx( 4 ) ) );
			// Disabled tiles use the same color at alpha 178 of 255, about 70 % opacity.
			tileColorDisabled = tileColor.WithAlpha( 178 );
		}

		private void AddMonths( DateTime dateTime, bool insertBefore = false, int monthsToLoad = LOADING_COUNT )
		{
			List<DateTime> itemsToAdd = new List<DateTime>();

			for( int i = 0; i < monthsToLoad; i++ )
			{
				DateTime firstOfMonth = StartOfMonth( dateTime ).AddMonths( insertBefore ? i : i + 1 );
				DateTime currentDate = Helper.StartOfWeek( firstOfMonth );

				// Steps back a week when the computed week start lies inside the month past its
				// 1st, so that the row holding the 1st is included.
				if( currentDate.Month == firstOfMonth.Month
					&& currentDate.Day > 1 )
				{
					currentDate = currentDate.AddDays( -7 );
				}

				List<DateTime> items = new List<DateTime>()
				{
					default
				};

				// The items.Count == 1 check forces the first row in even when it starts in the
				// previous month; after that, rows are added only while they start inside the
				// month.
				while( Helper.IsSameMonth( currentDate, firstOfMonth ) || items.Count == 1 )
				{
					// Week starts are midnights, whose tick counts are even, so the added tick
					// makes the value odd. BindDay reads an odd value as a first row that reaches
					// back into the previous month, for example a row starting on that month's
					// 29th.
					items.Add( items.Count > 1 || currentDate == firstOfMonth ? currentDate : currentDate.AddTicks( 1 ) );
					currentDate = currentDate.AddDays( 7 );
				}

				itemsToAdd.AddRange( items );
			}

			int currentSize = insertBefore ? 0 : WeekStarts.Count;
			WeekStarts.InsertRange( currentSize, itemsToAdd );
			NotifyItemRangeInserted( currentSize, itemsToAdd.Count );
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder( ViewGroup parent, int viewType )
		{
			LayoutInflater inflater = LayoutInflater.From( parent.Context );
			switch( (CalendarItemType) viewType )
			{
				case CalendarItemType.Day:
					View viewDays = inflater.Inflate( Resource.Layout.card_calendar, parent, false );
					return new CalendarDayHolder( viewDays, glide, onClick, onLongClick );
				case CalendarItemType.Header:
					View viewMonths = inflater.Inflate( Resource.Layout.card_month, parent, false );
					return new CalendarMonthHolder( viewMonths );
				default:
					throw new ArgumentOutOfRangeException( nameof( viewType ) );
			}
		}

		public void UpdateDate( DateTime date )
		{
			if( WeekStarts.IndexOf( Helper.StartOfWeek( date ) ) == -1 )
			{
				return;
			}

			// Drops the whole month from the cache but refreshes only the row for date; the
			// month's other rows reload on their next bind.
			Items.Remove( date.StartOfMonth() );
			NotifyItemChanged( GetDatePosition( date ) );
		}

		public override int GetItemViewType( int position )
		{
			return WeekStarts[position] == default
				? (int) CalendarItemType.Header
				: (int) CalendarItemType.Day;
		}

		public override void OnBindViewHolder( RecyclerView.ViewHolder holder, int position )
		{
			if( holder is CalendarMonthHolder monthHolder )
			{
				// Skips the header and the month's first row, which may start in the previous
				// month, so the header takes its month from the row after.
				monthHolder.BindView( WeekStarts[position + 2] );
			}
			else if( holder is CalendarDayHolder dayHolder )
			{
				dayHolder.BindView( position );
			}
		}

		public override int ItemCount => WeekStarts.Count;

		public void LoadBefore()
		{
			// Index 2 is the second row of the first loaded month; going back three months from it
			// and prepending loads the three months just before.
			AddMonths( WeekStarts[2].AddMonths( -LOADING_COUNT ), true, LOADING_COUNT );
		}

		public void LoadMoreEvents()
		{
			// The next-to-last entry is a row of the last loaded month, so appending from it adds
			// the three months that follow.
			AddMonths( WeekStarts[WeekStarts.Count - 2], false, LOADING_COUNT );
		}

		public int GetDatePosition( DateTime date )
		{
			date = date.Date;

			while( true )
			{
				int index = WeekStarts.IndexOf( Helper.StartOfWeek( date ) );

				if( index != -1 )
				{
					// A match just before a header is a month's last row. A day below 7 there
					// belongs to the next month, whose first row is one tick off, so IndexOf
					// misses it. That row sits two places on, past the header.
					if( date.Day < 7 && WeekStarts.Count > index + 1 && WeekStarts[index + 1] == default )
					{
						return index + 2;
					}

					return index;
				}
				else
				{
					if( date < WeekStarts[2] )
					{
						LoadBefore();
					}
					else
					{
						LoadMoreEvents();
					}
				}
			}
		}
	}

	public class CalendarMonthHolder : RecyclerView.ViewHolder
	{
		private TextView header;

		public CalendarMonthHolder( View itemView ) : base( itemView )
		{
			header = itemView as TextView;
		}

		public void BindView( DateTime day )
		{
			header.Text = day.ToMonthYearStringFixed();
		}
	}

	public class CalendarDayHolder : RecyclerView.ViewHolder
	{
		private List<CalendarDayView> days;

		public CalendarDayHolder( View itemView, RequestManager glide, Action<CalendarDayView> onClick, Action<CalendarDayView> onLongClick ) : base( itemView )
		{
			days = new List<CalendarDayView>()
			{
				itemView.FindViewById<CalendarDayView>( Resource.Id.Day1 ),
				itemView.FindViewById<CalendarDayView>( Resource.Id.Day2 ),
				itemView.FindViewById<CalendarDayView>( Resource.Id.Day3 ),
				itemView.FindViewById<CalendarDayView>( Resource.Id.Day4 ),
				itemView.FindViewById<CalendarDayView>( Resource.Id.Day5 ),
				itemView.FindViewById<CalendarDayView>( Resource.Id.Day6 ),
				itemView.FindViewById<CalendarDayView>( Resource.Id.Day7 )
			};

			for( int i = 0; i < 7; i++ )
			{
				days[i].Init( glide, onClick, onLongClick );
			}
		}

		public void BindView( int position )
		{
			for( int i = 0; i < 7; i++ )
			{
				days[i].BindDay( position, i );
			}
		}
	}

	[Register( "zenvafen.diarium.CalendarDayView" )]
	public class CalendarDayView : CardView
	{
		public DateTime BoundDay { get; private set; }

		private TextView dayText;
		private TextView multipleEntriesText;
		private ImageView previewImg;
		private RequestManager glide;
		private long shownImageKey;
		private bool wasToday;

		public CalendarDayView( Context context, IAttributeSet attrs ) : base( context, attrs )
		{
		}

		protected override void OnMeasure( int widthMeasureSpec, int heightMeasureSpec )
		{
			// Passing the width spec for both dimensions makes every tile square.
			base.OnMeasure( widthMeasureSpec, widthMeasureSpec );
		}

		internal void Init( RequestManager glide, Action<CalendarDayView> onClick, Action<CalendarDayView> onLongClick )
		{
			this.glide = glide;

			dayText = FindViewById<TextView>( Resource.Id.DayText );
			multipleEntriesText = FindViewById<TextView>( Resource.Id.MultipleEntriesText );
			previewImg = FindViewById<ImageView>( Resource.Id.PreviewImg );

			// Handlers receive the tile itself, so callers read BoundDay to learn which day was
			// tapped.
			Click += ( sender, e ) =>
			{
				onClick( this );
			};
			LongClick += ( sender, e ) =>
			{
				onLongClick( this );
			};
		}

		public void BindDay( int position, int offset )
		{
			DateTime currentDate = CalendarAdapter.WeekStarts[position];
			// An odd tick count flags a month's first row; the tick is removed before the day is
			// computed.
			bool bottomHalf = currentDate.Ticks % 2 != 0;

			if( bottomHalf ) currentDate = currentDate.AddTicks( -1 );
			BoundDay = currentDate.AddDays( offset );
			DateTime day = BoundDay;
			dayText.Text = BoundDay.Day.ToString();

			// A tile is outside the month in two cases. One is a flagged first row showing a day
			// above 7, the previous month's tail. The other is a month's last row, followed by a
			// header or the list end, showing a day below 7.
			bool outsideMonth = ( bottomHalf && day.Day > 7 )
				|| ( day.Day < 7 && ( CalendarAdapter.WeekStarts.Count == position + 1 || CalendarAdapter.WeekStarts[position + 1] == default ) );

			List<DiaryEntry> entries = null;

			if( !outsideMonth )
			{
				DateTime monthStart = BoundDay.StartOfMonth();

				if( !CalendarAdapter.Items.TryGetValue( monthStart, out entries ) )
				{
					CalendarAdapter.Items[monthStart] = entries = DatabaseHelper.GetEntriesWithPreviewPicBetweenDates( monthStart, monthStart.AddMonths( 1 ) );
				}
			}

			SetCardBackgroundColor( outsideMonth ? CalendarAdapter.tileColorDisabled : CalendarAdapter.tileColor );
			Enabled = !outsideMonth;

			List<DiaryEntry> matchingEntries = entries?.Where( x => x.DiaryEntryId.Date == day ).ToList();
			// Prefers the first entry that has media; otherwise takes the day's first entry.
			// Outside days have null entries, so no dots or preview show.
			DiaryEntry toShow = matchingEntries?.Find( x => x.Media.Count > 0 ) ?? matchingEntries?.FirstOrDefault();

			multipleEntriesText.Visibility = SetVisible( matchingEntries?.Count > 1 );

			if( matchingEntries?.Count > 1 )
			{
				// One dot per entry, so three entries give three dots.
				multipleEntriesText.Text = new string( '⬤', matchingEntries.Count );
			}

			bool isToday = !outsideMonth && day.Date == DateTime.Today;

			// The background resource is touched only when the today state flips; wasToday starts
			// false.
			if( isToday != wasToday )
			{
				wasToday = isToday;
				dayText.SetBackgroundResource( isToday ? Resource.Drawable.calendar_day_background : 0 );
			}

			previewImg.SetBackgroundColor( toShow != null ? App.AccentColor : Color.Transparent );
			dayText.Selected = toShow != null;
			dayText.Visibility = SetVisible( !outsideMonth );

			DiaryMedia firstImage = toShow?.EnsurePreviewPicLoaded()?.FirstImageMedia;

			if( firstImage != null )
			{
				// Data length plus day ticks serves as a cheap identity of the shown image. An
				// equal key means the tile already shows it, so nothing is reloaded; zero means no
				// image is shown.
				long key = firstImage.Data.Length + day.Ticks;

				if( key == shownImageKey ) return;

				// The shadow is added only when switching from no image to an image, keeping the
				// day number readable on the picture.
				if( shownImageKey == 0 )
				{
					dayText.SetShadowLayer( DpToPx( 2 ), 0, 0, Helper.IsDarkTheme ? Color.White : Color.Black );
				}

				shownImageKey = key;
				glide.Clear( previewImg );
				previewImg.Foreground = null;
				previewImg.PostDelayed( () =>
				{
					// By the end of the 100 ms delay the tile may have been rebound to another
					// day; the load is then dropped.
					if( BoundDay != day ) return;

					previewImg.Foreground = Resources.GetDrawable( Resource.Drawable.calendar_filter, previewImg.Context.Theme );
					glide.AsBitmap().Load( firstImage.Data ).Into( previewImg );
				}, 100 );
			}
			else
			{
				glide.Clear( previewImg );
				previewImg.Foreground = null;

				if( shownImageKey != 0 )
				{
					dayText.SetShadowLayer( 0, 0, 0, Color.Transparent );
				}

				shownImageKey = 0;
			}
		}
	}
}
