using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.AppCompat.Widget;
using MeltaRo;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Diarium
{

	public class CalendarFragment : Fragment, ICalendarHost
	{
		RecyclerView recyclerView;
		CalendarAdapter adapter;

		/// <summary>
		/// Called when a view should be created
		/// </summary>
		/// <param name="inflater">Layout inflater</param>
		/// <param name="container">A view to put the new view into</param>
		/// <param name="savedInstanceState">Data after config changes</param>
		/// <returns>The new view</returns>
		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.calendar_fragment, container, false);
			view.FindViewById<WeekDayHeader>(Resource.Id.calendar_header_layout).SetBackgroundColor(Helper.GetToolbarColor(Context));

			adapter = new CalendarAdapter(this, Day_Click, Day_LongClick);
			recyclerView = view.FindViewById<RecyclerView>(Resource.Id.calendar_list);
			// The item animator is removed, so rebinding a day does not animate it.
			recyclerView.SetItemAnimator(null);
			recyclerView.HasFixedSize = true;
			recyclerView.SetAdapter(adapter);
			recyclerView.AddOnScrollListener(new EndlessRecyclerViewScrollListener(recyclerView));

			// Show the current month by scrolling to its last day
			DateTime monthStart = Tools.StartOfMonth(DateTime.Today);
			// Moving to the start of the next month and stepping back one day gives the last day
			// of the current month. For example, 1 Mar becomes 1 Apr and then 31 Mar.
			monthStart = monthStart.AddMonths(1);
			SetDay(monthStart.AddDays(-1));

			return view;
		}

		/// <summary>
		/// Called when all views are about to be destroyed
		/// </summary>
		public override void OnDestroyView()
		{
			// The adapter is detached before the view is destroyed, so the RecyclerView stops
			// holding it.
			recyclerView.SetAdapter(null);
			base.OnDestroyView();
		}

		/// <summary>
		/// Updates the date displayed on the left at the top of the calendar
		/// </summary>
		/// <param name="date">A new date</param>
		public void UpdateDate(DateTime date) => adapter.UpdateDate(date);
		
		/// <summary>
		/// Scrolls to a specific day in the calendar
		/// </summary>
		/// <param name="date">The date to show</param>
		/// <param name="updateCalendar">Unused</param>
		public void SetDay(DateTime date, bool updateCalendar = true)
		{
			// Any ongoing fling is stopped first, so it does not carry the list past the position
			// set below.
			recyclerView.StopScroll();
			int position = adapter.GetDatePosition(date);
			recyclerView.ScrollToPosition(position);
		}

		/// <summary>
		/// Invoked when the user pressed on a calendar day until the vibration
		/// </summary>
		/// <param name="view">The calendar day</param>
		private void Day_LongClick(CalendarDayView view)
		{
			DateTime date = view.BoundDay;
			PopupMenu dayMenu = new PopupMenu(Context, view);
			((AndroidX.AppCompat.View.Menu.MenuBuilder)dayMenu.Menu).SetOptionalIconsVisible(true);

			List<DiaryEntry> entries = DatabaseHelper.GetEntriesOfDay(date, RetrieveMedia.None);
			foreach (DiaryEntry entry in entries)
			{
				// Each item ID is the entry's index in the list. IDs -1 and -2 are reserved for
				// the two fixed actions, so they cannot collide with an index.
				dayMenu.Menu.Add(0, entries.IndexOf(entry), 0, entry.HeadingOrTime).SetIcon(Resource.Drawable.ic_menu_diary);
			}
			dayMenu.Menu.Add(0, -1, 0, Tools.GetString(Resource.String.calendar_add_entry)).SetIcon(Resource.Drawable.icon_white_add);
			// The fixed actions sit in group 1, so the group divider separates them from the day's
			// entries.
			dayMenu.Menu.Add(1, -2, 0, Tools.GetString(Resource.String.on_this_day_title)).SetIcon(Resource.Drawable.ic_menu_on_this_day);
			dayMenu.Menu.SetGroupDividerEnabled(true);

			dayMenu.MenuItemClick += (se, ev) =>
			{
				Context.StartActivity(ev.Item.ItemId switch
				{
					-2 => new Intent(Context, typeof(EntryListActivity)).PutExtra("onThisDayDate", date.Ticks),
					-1 => DetailsActivity.GetIntent(date).PutExtra("forceNewEntry", true),
					_ => DetailsActivity.GetIntent(entries[ev.Item.ItemId].DiaryEntryId)
				});
			};
			dayMenu.Show();
		}

		/// <summary>
		/// Invoked when the user tapped on a day in the calendar
		/// </summary>
		/// <param name="view">Calendar day</param>
		private void Day_Click(CalendarDayView view)
		{
			DateTime date = view.BoundDay;
			List<DiaryEntry> entries = DatabaseHelper.GetEntriesOfDay(date, RetrieveMedia.None);
			Intent intent;
			// Several entries open the day list, one entry opens that entry, and no entry opens a
			// new entry for that date.
			if (entries.Count > 1) intent = new Intent(Context, typeof(EntryListActivity)).PutExtra("day", date.Ticks);
			else if (entries.Count == 1) intent = DetailsActivity.GetIntent(entries[0].DiaryEntryId);
			else intent = DetailsActivity.GetIntent(date);
			Context.StartActivity(intent);
		}
	}
}
