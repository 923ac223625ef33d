/*
 * Builds and maintains the flat, newest-first row list behind the diary timeline. Each month
 * header is followed by that month's entries, plus placeholder rows for empty days when
 * Settings.ShowDaysWithoutEntries is on. PrepareListItems turns a database date range into rows.
 * The constructor, LoadMoreEvents and LoadBefore widen the loaded window between startPeriod and
 * endPeriod at its newer and older ends, and GetDatePosition keeps widening it until a requested
 * date is covered. UpdateDate patches single rows after an entry changes, UpdateData replaces all
 * rows with caller-grouped dates, and each change is paired with the matching RecyclerView
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Color = Android.Graphics.Color;
using MeltaRo;
using Google.Android.Material.Color;

namespace Diarium
{
    public class TimelineListAdapter : RecyclerView.Adapter, ICalendarListAdapter
    {
        /// <summary>
        /// Months added by each LoadMoreEvents or LoadBefore call.
        /// </summary>
        public const int LOADING_MONTHS_AMOUNT = 1;
        public List<ListItemModel> listItems;
        private IOnDayClickListener onDayClickListener;
        private DateTime startPeriod;
        private DateTime endPeriod;
        private RequestManager glide;

        public int LoadingThreshold {
            get {
                return 8;
            }
        }

        public TimelineListAdapter(RequestManager glide, IOnDayClickListener onDayClickListener, bool timeline = false)
        {
            this.onDayClickListener = onDayClickListener;
            this.glide = glide;
            if (timeline) {
                DateTime startOfCurrentMonth = Tools.StartOfMonth(DateTime.Today);
                // With empty days shown, the window is one month either side of the current one.
                // Otherwise it reaches (Year − 2) × 12 months back and forward: for a current
                // month in year Y, the start lands in year 2, so practically every entry loads at
                // once.
                int periodLength = Settings.ShowDaysWithoutEntries ? 1 : (startOfCurrentMonth.Year - 2) * 12;
                startPeriod = startOfCurrentMonth.AddMonths(-periodLength);
                endPeriod = startOfCurrentMonth.AddMonths(periodLength + 1);
                // Whole months between the two bounds, e.g. March to June of the same year gives
                // 3; with empty days shown this is always 3.
                int monthCount = (endPeriod.Month - startPeriod.Month) + 12 * (endPeriod.Year - startPeriod.Year);

                listItems = PrepareListItems(startPeriod, monthCount);
            }
        }

        public void UpdateData(List<DateGroup> items)
        {
            listItems = new List<ListItemModel>();
            foreach (DateGroup group in items) {
                listItems.Add(new ListItemModel(group.GroupingDate, ListItemType.Month));
                // Rows follow the order in which the groups and their dates arrive; nothing is
                // sorted here.
                listItems.AddRange(group.Dates.Select(x => new ListItemModel(x)));
            }

            this.NotifyDataSetChanged();
        }

        public void LoadMoreEvents()
        {
            // The list runs newest first, so months after endPeriod go to the front. endPeriod
            // advances only after the query, because the new months begin at the old bound.
            List<ListItemModel> items = PrepareListItems(this.endPeriod, LOADING_MONTHS_AMOUNT);
            this.endPeriod = endPeriod.AddMonths(LOADING_MONTHS_AMOUNT);
            this.listItems.InsertRange(0, items);
            this.NotifyItemRangeInserted(0, items.Count);
        }

        public void LoadBefore()
        {
            // Here the bound moves first, because the new older month begins at the new
            // startPeriod and its rows are appended at the back.
            this.startPeriod = startPeriod.AddMonths(-LOADING_MONTHS_AMOUNT);
            List<ListItemModel> items = PrepareListItems(this.startPeriod, LOADING_MONTHS_AMOUNT);
            this.listItems.InsertRange(this.listItems.Count, items);
            this.NotifyItemRangeInserted(this.listItems.Count - items.Count, items.Count);
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.From(parent.Context);

            return (ListItemType)viewType switch {
                ListItemType.Day => new DayHolder(inflater.Inflate(Resource.Layout.day_item, parent, false), onDayClickListener),
                ListItemType.Month => new MonthHolder(inflater.Inflate(Resource.Layout.month_item, parent, false)),
                ListItemType.Event => new EventHolder(inflater.Inflate(Resource.Layout.event_item, parent, false), glide, onDayClickListener),
                _ => throw new NotImplementedException(),
            };
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as ListHolder).BindView(listItems[position]);
        }

        public override int ItemCount => this.listItems.Count;

        public int GetDatePosition(DateTime date)
        {
            // Only with empty days shown is the window narrow enough to need growing. Each pass
            // adds one month at the end that lies toward the date, until the date is strictly
            // between startPeriod and endPeriod.
            while (Settings.ShowDaysWithoutEntries == true && ((date >= endPeriod) || date <= startPeriod)) {
                if (date >= endPeriod)
                    LoadMoreEvents();
                else if (date <= startPeriod)
                    LoadBefore();
            }

            // Rows run from newest to oldest, so the last non-header row dated at or after the
            // target is the nearest one. For 10 May with rows 12 May, 10 May 21:00, 10 May 08:00
            // and 9 May, it picks 10 May 08:00; the loop below then walks up to 10 May 21:00, the
            // top row of that day.
            int i = this.listItems.FindLastIndex(x => x.Type != ListItemType.Month && x.Date >= date );

            // find the entry edge.
            while (i > 0 && this.listItems[i - 1].Date.Date == date.Date)
                i--;

            // -1 means no row is on or after the date (all are older or the list is empty), and
            // the top of the list is used instead.
            if (i != -1)
                return i;

            return 0;
        }

        public override int GetItemViewType(int position)
        {
            return (int)listItems[position].Type;
        }

        /// <summary>
        /// Builds rows for capacityMonth months from startPeriod. startPeriod must be the first of
        /// a month so that the filler keys below match the StartOfMonth group keys; every caller in
        /// this class passes a month start.
        /// </summary>
        public static List<ListItemModel> PrepareListItems(DateTime startPeriod, int capacityMonth)
        {
            // Entries are bucketed by the first day of their month, giving one dictionary key per
            // month that has entries.
            var items = DatabaseHelper.EntriesBetweenDates(startPeriod, startPeriod.AddMonths(capacityMonth))
                .GroupBy(x => Tools.StartOfMonth(x.DiaryEntryId), x => x, (key, y) => new {
                    Key = key,
                    Entries = y.ToList()
                })
                .ToDictionary(x => x.Key, x => x.Entries);

            if (Settings.ShowDaysWithoutEntries) {
                for (int i = 0; i < capacityMonth; i++) {
                    var key = startPeriod.AddMonths(i);
                    if (!items.ContainsKey(key))
                        items[key] = new List<DiaryEntry>();
                }
            }

            var listItems = new List<ListItemModel>();
            // Months go newest first. Within each month the walk starts at its last day (1 March
            // gives 31 March) and steps back one day until the month changes, so days also run
            // newest first.
            foreach (var month in items.OrderByDescending(x => x.Key)) {
                listItems.Add(new ListItemModel(month.Key, ListItemType.Month));
                var monthIterator = month.Key.AddMonths(1).AddDays(-1);

                while (monthIterator.Month == month.Key.Month) {
                    // Several entries on one day appear latest time first; a day with none gets a
                    // placeholder only when empty days are shown.
                    var dayEntries = month.Value.Where(x => x.DiaryEntryId.Date == monthIterator.Date).OrderByDescending(x => x.DiaryEntryId).ToList();

                    if (dayEntries.Count == 0 && Settings.ShowDaysWithoutEntries)
                        listItems.Add(new ListItemModel(monthIterator, ListItemType.Day));

                    foreach (var day in dayEntries)
                        listItems.Add(new ListItemModel(day));

                    monthIterator = monthIterator.AddDays(-1);
                }
            }

            return listItems;
        }

        public void UpdateDate(DateTime date)
        {
            // Dates outside the loaded window have no rows to patch and are ignored.
            if (date < startPeriod || date > endPeriod)
                return;

            // position matches the exact timestamp, while sameDayItems collects every non-header
            // row of that calendar day; the entry is re-read to learn whether it still exists.
            int position = listItems.FindIndex(x => x.Date == date && x.Type != ListItemType.Month);
            var sameDayItems = listItems.FindAll(x => x.Date.Date == date.Date && x.Type != ListItemType.Month);
            var entry = DatabaseHelper.GetEntry(date, RetrieveMedia.None);

            // Remove or update if it exists
            if (position != -1) {
                // Update, event/empty day to event
                if (entry != null) {
                    listItems[position] = new ListItemModel(entry);
                    NotifyItemChanged(position);
                }
                // Remove, day with event to empty day
                else if (sameDayItems.Count == 1 && Settings.ShowDaysWithoutEntries) {
                    // The only row left for that day becomes an empty-day placeholder instead of
                    // disappearing.
                    listItems[position] = new ListItemModel(date.Date, ListItemType.Day);
                    NotifyItemChanged(position);
                }
                // Remove, event to no event
                else {
                    listItems.RemoveAt(position);
                    this.NotifyItemRemoved(position);

                    // Remove month if last one
                    if (!listItems.Any(x => x.Type != ListItemType.Month && Helper.IsSameMonth(date, x.Date))) {
                        // No row of that month remains, so the removed row was its only one and
                        // sat directly below its header, which is now at position - 1.
                        listItems.RemoveAt(position - 1);
                        this.NotifyItemRemoved(position - 1);
                    }
                }
            }
            // Insert, empty day/day without event to event
            else if (entry != null) {
                // There's only a month item or empty day
                if (sameDayItems.Count == 1 && sameDayItems[0].Type == ListItemType.Day) {
                    // The day's placeholder is swapped in place for the new entry, so no header or
                    // insert is needed.
                    var pos = listItems.IndexOf(sameDayItems[0]);
                    listItems[pos] = new ListItemModel(entry);
                    NotifyItemChanged(pos);
                }
                else if (!Settings.ShowDaysWithoutEntries || (date < endPeriod && date >= startPeriod))
                {
                    // Inserts after the last row newer than the entry or after its own month
                    // header. For example, with rows [May header, 12 May, 8 May], a 10 May entry
                    // gets index 1 + 1 = 2, between the two days.
                    int addPos = this.listItems.FindLastIndex(x => x.Date > date || (x.Type == ListItemType.Month && Helper.IsSameMonth(x.Date, date))) + 1;

                    // No month exists that the day can insert with, add it
                    if(!listItems.Any(x => Helper.IsSameMonth(date, x.Date)))
                    {
                        listItems.Insert(addPos, new ListItemModel(Tools.StartOfMonth(date), ListItemType.Month));
                        NotifyItemInserted(addPos);
                        // The new header now sits at addPos, so the entry goes one row below it.
                        addPos += 1;
                    }

                    listItems.Insert(addPos, new ListItemModel(entry));
                    this.NotifyItemInserted(addPos);
                }
            }
        }
    }
}
