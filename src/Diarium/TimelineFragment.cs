/*
 * Keeps a month calendar in a ViewPager2 and a timeline RecyclerView in step around the static
 * SelectedDay. The calendar pager loads more months when it nears either end. When paging settles
 * on a different month, SetDay moves the selection to that month, which updates the toolbar
 * header, the highlighted calendar cells and the list position. UpdateCalendarItem finds a date's
 * month page, can jump to it, and refreshes the day either through a bound holder or by marking
 * the page changed. The calendar can be collapsed to zero height, and most calendar refreshes are
 * skipped while it is hidden.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using MeltaRo;
using System;
using Google.Android.Material.DatePicker;
using Android.Content;
using Bumptech.Glide;
using AndroidX.ViewPager2.Widget;

namespace Diarium
{
    public class TimelineFragment : Fragment, ICalendarHost, IOnDayClickListener, ViewPager2.IPageTransformer
    {
        private LinearLayout monthCalendarWrapper;
        private TimelineListAdapter listAdapter;
        private RecyclerView recyclerView;
        private ViewPager2 calendarViewPager;
        private TimelineMonthAdapter monthAdapter;
        /// <summary>
        /// Starts at default(DateTime) and is updated each time paging settles on a different
        /// month.
        /// </summary>
        private DateTime currentMonth;

        /// <summary>
        /// Static, so the selected day survives the fragment being recreated. It is reset to today
        /// only on a fresh creation.
        /// </summary>
        public static DateTime SelectedDay { get; private set; } = DateTime.Today;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            if (savedInstanceState == null)
            {
                SelectedDay = DateTime.Today;
            }

            // Called before inflating, since it only touches the activity's toolbar. It requires
            // the host to be a MainActivity.
            SetMonthHeader();

            View v = inflater.Inflate(Resource.Layout.timeline, container, false);

            v.FindViewById<Google.Android.Material.FloatingActionButton.FloatingActionButton>(Resource.Id.fab).Click += Fab_Click;
            v.FindViewById<WeekDayHeader>(Resource.Id.dayHeader);

            monthCalendarWrapper = v.FindViewById<LinearLayout>(Resource.Id.monthCalendarWrapper);
            // Enabling the Changing transition animates the wrapper's height change when
            // ToggleCalendar collapses or expands it.
            monthCalendarWrapper.LayoutTransition.EnableTransitionType(Android.Animation.LayoutTransitionType.Changing);
            monthCalendarWrapper.Elevation = 0.1f;
            monthCalendarWrapper.SetBackgroundColor(Helper.GetToolbarColor(Context));

            calendarViewPager = v.FindViewById<ViewPager2>(Resource.Id.monthAdapter);
            calendarViewPager.SetBackgroundColor(Helper.GetToolbarColor(Context));
            calendarViewPager.Adapter = monthAdapter = new TimelineMonthAdapter(SelectedDay);
            calendarViewPager.SetPageTransformer(this);
            // Posted so the jump to page 4 runs after the pager has been laid out, without
            // animation.
            calendarViewPager.Post(() => calendarViewPager.SetCurrentItem(4, false));
            calendarViewPager.RegisterOnPageChangeCallback(new MyOnPageChangeCallback((position) =>
            {
                // Reaching the first two or last two pages triggers loading. For example, with 9
                // pages, positions 0 and 1 call LoadBefore and positions 7 and 8 call LoadMore.
                if (position < 2)
                    monthAdapter.LoadBefore();
                else if (position >= monthAdapter.ItemCount - 2)
                    monthAdapter.LoadMore();
            },
            (state) =>
            {
                // Waiting for the idle state means a swipe counts only once it comes to rest.
                // Passing pages mid-swipe does not change the selected day.
                if (state == ViewPager2.ScrollStateIdle)
                {
                    DateTime newMonth = monthAdapter.GetMonthForPosition(calendarViewPager.CurrentItem);
                    if (newMonth != currentMonth)
                    {
                        currentMonth = newMonth;
                        SetDay(newMonth);
                    }
                }
            }));
            UpdateCalendarItem(SelectedDay, true);

            if (!Settings.ShowCalendar)
            {
                // Hidden at start by giving the wrapper zero height, the same way ToggleCalendar
                // hides it.
                monthCalendarWrapper.LayoutParameters.Height = 0;
                monthCalendarWrapper.RequestLayout();
            }

            recyclerView = v.FindViewById<RecyclerView>(Resource.Id.recyclerView);
            recyclerView.HasFixedSize = true;
            recyclerView.SetAdapter(listAdapter = new TimelineListAdapter(Glide.With(this), this, true));
            recyclerView.AddItemDecoration(new TimelineItemDecoration(Activity));
            recyclerView.ScrollToPosition(listAdapter.GetDatePosition(SelectedDay));
            recyclerView.AddOnScrollListener(new EndlessRecyclerViewScrollListener(recyclerView));
            recyclerView.SetItemAnimator(new MyItemAnimator());

            return v;
        }

        public override void OnDestroyView()
        {
            recyclerView.SetAdapter(null);

            base.OnDestroyView();
        }

        private void Fab_Click(object sender, EventArgs e)
        {
            var datePicker = MaterialDatePicker.Builder.DatePicker()
                .SetTitleText(Resource.String.chooseTime)
                .SetSelection(DateTime.Today.ToAndroidMillis())
                .Build();

            datePicker.AddOnPositiveButtonClickListener(new DatePickerResultListener((start, _) =>
            {
                // Activity is checked for null because the picker result can arrive after the
                // fragment has left its activity. forceNewEntry is set to true on the
                // DetailsActivity intent.
                Activity?.StartActivity(DetailsActivity.GetIntent(start).PutExtra("forceNewEntry", true));
            }));

            datePicker.Show(Activity.SupportFragmentManager, datePicker.ToString());
        }

        private void SetMonthHeader() => (Activity as MainActivity).SetToolbarTitle(SelectedDay.ToMonthYearStringFixed());

        public void OnDayClick(DateTime dateTime) => Activity.StartActivity(DetailsActivity.GetIntent(dateTime));

        public void SetDay(DateTime date, bool updateList = true)
        {
            // Both flags and the old date are computed before SelectedDay is overwritten. For
            // example, moving from the 31st of one month to the 1st of the next sets both flags.
            bool monthChanged = !SelectedDay.IsSameMonth(date);
            bool dayChanged = SelectedDay != date;
            DateTime oldDate = SelectedDay;

            SelectedDay = date;

            if (monthChanged)
            {
                SetMonthHeader();
            }

            if (dayChanged)
            {
                // The old day is refreshed first so its highlight clears, then the new day is
                // refreshed and its month page brought into view.
                UpdateCalendarItem(oldDate, false, false);
                if (Settings.ShowCalendar)
                {
                    UpdateCalendarItem(SelectedDay, true);
                }

                if (updateList)
                {
                    // An ongoing fling is stopped so it cannot carry the list past the position
                    // jumped to.
                    recyclerView.StopScroll();
                    recyclerView.ScrollToPosition(listAdapter.GetDatePosition(SelectedDay));
                }
            }
        }

        public void UpdateDate(DateTime date)
        {
            // checkDatabase is true here, so the calendar cell is refreshed even while the
            // calendar is hidden. The list adapter is updated too.
            UpdateCalendarItem(date, false, true);
            listAdapter.UpdateDate(date);
        }

        public void UpdateCalendarItem(DateTime date, bool goToDay, bool checkDatabase = false)
        {
            // While the calendar is hidden, only calls with checkDatabase set do any work.
            if (!Settings.ShowCalendar && !checkDatabase)
            {
                return;
            }

            // A ViewPager2's first child is its internal RecyclerView, which holds the bound month
            // pages.
            var pagerRecyclerView = calendarViewPager.GetChildAt(0) as RecyclerView;
            int position = monthAdapter.GetDatePosition(date, goToDay, out bool futureLoaded);
            if (position != RecyclerView.NoPosition)
            {
                if (goToDay)
                {
                    calendarViewPager.SetCurrentItem(position, false);
                    if (futureLoaded)
                    {
                        // When GetDatePosition reports that later months were loaded, the same
                        // position is set again after a post, once the pager has handled the new
                        // pages.
                        calendarViewPager.Post(() => calendarViewPager.SetCurrentItem(position, false));
                    }
                }

                // A page that is currently bound is refreshed in place. Otherwise it is marked
                // changed so it is rebound when shown.
                if (pagerRecyclerView.FindViewHolderForAdapterPosition(position) is RecyclerViewHolder h)
                {
                    h.NotifyDayChanged(date, checkDatabase);
                }
                else
                {
                    monthAdapter.NotifyItemChanged(position);
                }
            }

            if (checkDatabase)
            {
                // With a database check, the page at GetOutsideMonthDatePosition is refreshed too,
                // but only if that page's holder is currently bound.
                position = monthAdapter.GetOutsideMonthDatePosition(date.Date);
                (pagerRecyclerView.FindViewHolderForAdapterPosition(position) as RecyclerViewHolder)?.NotifyDayChanged(date, checkDatabase);
            }
        }

        public void ToggleCalendar()
        {
            Settings.ShowCalendar = !Settings.ShowCalendar;

            bool show = Settings.ShowCalendar;

            var p = monthCalendarWrapper.LayoutParameters;
            p.Height = show ? ViewGroup.LayoutParams.WrapContent : 0;
            // Assigning the layout parameters back makes the wrapper lay out again at the new
            // height.
            monthCalendarWrapper.LayoutParameters = p;

            if (show)
            {
                // Pages are rebound because refreshes were skipped while the calendar was hidden.
                // The pager then jumps back to the selected day.
                monthAdapter.NotifyDataSetChanged();
                UpdateCalendarItem(SelectedDay, true);
            }
        }

        #region IPageTransformer
        /// <summary>
        /// The fragment registers itself as the page transformer, and this method leaves every page
        /// untransformed.
        /// </summary>
        public void TransformPage(View p0, float p1)
        {
        }
        #endregion
    }
}
