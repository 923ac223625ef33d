/*
 * Drives a month-by-month calendar pager. Each outer item is one month held as a 42-day grid of
 * six weeks, drawn by an inner seven-column RecyclerView whose adapter marks days with diary
 * entries, today and the selected day. The outer list starts with eight months around the selected
 * day and grows two months at a time at either end through LoadBefore, LoadMore or
 * GetDatePosition. Throughout, cell 7 of a grid (the first day of its second week) stands for the
 * grid's month, because its first week may start in the previous month. Tapping a day cell asks
 * the current TimelineFragment to select it.
 */
using AndroidX.RecyclerView.Widget;
using System.Collections.Generic;
using System;
using Android.Views;
using Android.Widget;
using Android.Content;
using AndroidX.Core.View;
using Android.Graphics;
using System.Linq;
using MeltaRo;
using Android.Content.Res;
using AndroidX.Fragment.App;

namespace Diarium
{
    public class TimelineMonthAdapter : RecyclerView.Adapter
    {
        List<List<DateTime>> months = new List<List<DateTime>>();

        /// <summary>
        /// Months built on each side of the selected month: offsets −4 to 3 give eight grids, with
        /// the selected month at index 4.
        /// </summary>
        public const int InitialCacheOffset = 4;

        public TimelineMonthAdapter(DateTime selectedDay)
        {
            for(int i = -InitialCacheOffset; i < InitialCacheOffset; i++)
            {
                AddMonths(Tools.StartOfMonth(selectedDay).AddMonths(i));
            }
        }

        private void AddMonths(DateTime startOfMonth, bool insertBefore = false)
        {
            List<DateTime> month = new List<DateTime>();

            // The grid begins at the week holding the 1st. If that start still falls inside the
            // month after its 1st, it steps back one week so the 1st is included.
            var iterator = Helper.StartOfWeek(startOfMonth);
            if (iterator.Month == startOfMonth.Month && iterator.Day > 1)
                iterator = iterator.AddDays(-7);

            // Every grid gets 42 cells, six full rows padded with days from the neighbouring
            // months, so all pages share one shape.
            for (int i = 0; i < 6 * 7; i++) {
                month.Add(iterator);
                iterator = iterator.AddDays(1);
            }

            var pos = insertBefore ? 0 : months.Count;
            months.Insert(pos, month);
            this.NotifyItemInserted(pos);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            RecyclerViewHolder viewHolder = holder as RecyclerViewHolder;

            viewHolder.BindMonth(months[position]);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var parentView = new RecyclerView(parent.Context) {
                LayoutParameters = new RecyclerView.LayoutParams(RecyclerView.LayoutParams.MatchParent, RecyclerView.LayoutParams.MatchParent),
                HasFixedSize = true,
                OverScrollMode = OverScrollMode.Never
            };
            // Each inner grid shows one fixed month; suppressing layout and overscroll keeps it
            // from scrolling inside the pager.
            parentView.SuppressLayout(true);
            parentView.SetLayoutManager(new GridLayoutManager(parent.Context, 7));
            parentView.SetAdapter(new TimelineMonthGridAdapter());
            parentView.SetItemAnimator(new MyItemAnimator());
            return new RecyclerViewHolder(parentView);
        }

        public override int ItemCount => months.Count;

        public int GetDatePosition(DateTime day, bool expandIfNeeded, out bool collectionChanged)
        {
            collectionChanged = false;

            while (true) {
                // A month is found by its cell 7, so leading days that belong to the previous
                // month do not match.
                int position = months.FindIndex(x => Helper.IsSameMonth(day, x[7]));

                if (!expandIfNeeded)
                    return position;

                // Not loaded yet, so the list grows toward the date by two months per pass and the
                // search repeats.
                if(position == -1) {
                    var start = Tools.StartOfMonth(months.First()[7]);
                    if (day < start)
                        LoadBefore();
                    else
                        LoadMore();
                }
                else if(position < 2) {
                    // Closer than two months to the front, so two months are prepended to leave
                    // room to page back; the found index shifts by two on the next pass.
                    LoadBefore();
                }
                else if(position > ItemCount - (InitialCacheOffset - 1)) {
                    // Near the end: with 8 months, position 6 exceeds 8 − 3 = 5, so two months are
                    // appended and the next pass returns 6 with 10 loaded.
                    LoadMore();
                }
                else {
                    return position;
                }

                // Reports to the caller that months were added; after a prepend, earlier positions
                // no longer point at the same months.
                collectionChanged = true;
            }
        }

        public int GetOutsideMonthDatePosition(DateTime day)
        {
            // Finds the grid where the day appears only as a spill-over cell from a neighbouring
            // month; the match is on the exact DateTime, so the day must have no time part.
            return months.FindIndex(x => x.Contains(day) && !Helper.IsSameMonth(day, x[7]));
        }

        public void LoadBefore()
        {
            // Two separate calls, each reading the current first month, so the second inserts the
            // month before the one just added.
            AddMonths(Tools.StartOfMonth(months.First()[7]).AddMonths(-1), true);
            AddMonths(Tools.StartOfMonth(months.First()[7]).AddMonths(-1), true);
        }

        public void LoadMore()
        {
            AddMonths(Tools.StartOfMonth(months.Last()[7]).AddMonths(1));
            AddMonths(Tools.StartOfMonth(months.Last()[7]).AddMonths(1));
        }

        public DateTime GetMonthForPosition(int position)
        {
            return Tools.StartOfMonth(months[position][7]);
        }
    }

    class RecyclerViewHolder : RecyclerView.ViewHolder
    {
        TimelineMonthGridAdapter adapter;

        public RecyclerViewHolder(RecyclerView itemView) : base(itemView)
        {
            adapter = itemView.GetAdapter() as TimelineMonthGridAdapter;
        }

        public void BindMonth(List<DateTime> dates)
        {
            adapter.SetData(dates);
        }

        public void NotifyDayChanged(DateTime day, bool checkDatabase)
        {
            adapter.NotifyDayChanged(day, checkDatabase);
        }
    }

    class TimelineMonthGridAdapter : RecyclerView.Adapter
    {
        /// <summary>
        /// Days with entries, stored as DayOfYear numbers; no two dates in a 42-day grid share a
        /// DayOfYear, so lookups for dates in the grid are unambiguous.
        /// </summary>
        HashSet<int> calendarEvents = new HashSet<int>();
        List<DateTime> monthDays = new List<DateTime>();

        public void SetData(List<DateTime> month)
        {
            monthDays = month;
            // The range ends the day after the last cell so that the last cell's whole day is
            // covered.
            calendarEvents = DatabaseHelper.LookupBetweenDates(monthDays.First(), monthDays.Last().AddDays(1))
                .Select(x => x.DayOfYear)
                .ToHashSet();

            this.NotifyDataSetChanged();
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);

            var v = inflater.Inflate(Resource.Layout.timeline_month_item, parent, false);

            return new MonthDayHolder(v);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var monthHeaderDay = monthDays[7];
            var monthDay = monthDays[position];

            var viewHolder = holder as MonthDayHolder;
            // Selection is drawn only when the selected day lies in this grid's own month, so the
            // same date shown as a spill-over cell in a neighbouring grid stays unmarked.
            viewHolder.BindView(monthDay, Helper.IsSameMonth(monthDay, monthHeaderDay), HasDayEntry(monthDay),
                Helper.IsSameMonth(monthHeaderDay, TimelineFragment.SelectedDay) && monthDay.Date == TimelineFragment.SelectedDay.Date,
                monthDay.Date == DateTime.Today);
        }

        public override int ItemCount => monthDays.Count;

        public void NotifyDayChanged(DateTime date, bool checkDatabase)
        {
            // With checkDatabase, the cached set is brought in line with the database before the
            // cell is redrawn; without it, only the redraw happens.
            if (checkDatabase) {
                var existed = HasDayEntry(date);
                var exists = DatabaseHelper.HasEntryAtDate(date);
                if (existed && !exists) {
                    calendarEvents.Remove(date.DayOfYear);
                }
                else if(!existed && exists) {
                    calendarEvents.Add(date.DayOfYear);
                }
            }

            this.NotifyItemChanged(monthDays.IndexOf(date.Date));
        }

        public bool HasDayEntry(DateTime date)
        {
            return calendarEvents.Contains(date.DayOfYear);
        }
    }

    public class MonthDayHolder : RecyclerView.ViewHolder
    {
        View background;
        TextView textView;
        DateTime day;

        public MonthDayHolder(View itemView) : base(itemView)
        {
            // day is reassigned on every bind, so a recycled cell reports the date it currently
            // shows; the tap does nothing unless the context is a MainActivity showing a
            // TimelineFragment.
            itemView.Click += (s, e) => (((s as View).Context as MainActivity)?.CurrentFragment as TimelineFragment)?.SetDay(day.Date, true);
            textView = itemView.FindViewById<TextView>(Resource.Id.textview);
            background = itemView.FindViewById<View>(Resource.Id.background);
        }

        public void BindView(DateTime monthDay, bool inThisMonth, bool hasEvent, bool isSelected, bool isToday)
        {
            day = monthDay;
            ItemView.Selected = inThisMonth;
            // The selected cell is marked by disabling its views.
            background.Enabled = textView.Enabled = !isSelected;

            textView.Text = monthDay.Day.ToString();
            textView.SetTypeface(textView.Typeface, isToday ? TypefaceStyle.Bold : TypefaceStyle.Normal);
            background.SetBackgroundResource(hasEvent ? Resource.Drawable.outline_event : 0);

            // Today gets the accent colour only when it is neither selected nor a spill-over cell;
            // every other bind resets text colour and tint so recycled cells do not keep the
            // accent.
            if(isToday && !isSelected && inThisMonth) {
                ColorStateList accentColor = ColorStateList.ValueOf(App.AccentColor);

                background.BackgroundTintList = accentColor;
                textView.SetTextColor(App.AccentColor);
            }
            else {
                ColorStateList defaultColor = textView.Resources.GetColorStateList(Resource.Color.bgcolor, textView.Context.Theme);

                textView.SetTextColor(defaultColor);
                background.BackgroundTintList = null;
            }
        }
    }
}
