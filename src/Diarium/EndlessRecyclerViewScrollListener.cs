/*
 * Drives incremental loading and date tracking for a RecyclerView as it scrolls. On each scroll it
 * compares the visible positions with the adapter's LoadingThreshold and posts the adapter's load
 * callbacks to the view's queue, so they run after the current scroll pass rather than inside it.
 * For a timeline adapter it also reports the date of the topmost visible item to the timeline
 * fragment when that date changes during a vertical scroll. The layout manager and adapter are
 * read once in the constructor, so the view must already have both set when the listener is
 * created.
 */
using System;
using Android.OS;
using AndroidX.RecyclerView.Widget;
using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Diarium
{
    public class EndlessRecyclerViewScrollListener : RecyclerView.OnScrollListener
    {
        private LinearLayoutManager layoutManager;
        private ICalendarListAdapter listAdapter;
		private RecyclerView recyclerView;
        /// <summary>
        /// Date of the top item seen on the previous scroll, so SetDay is only called when it
        /// changes.
        /// </summary>
        private DateTime savedDate;

        public EndlessRecyclerViewScrollListener(RecyclerView recyclerView)
        {
			this.recyclerView = recyclerView;
			
            layoutManager = recyclerView.GetLayoutManager() as LinearLayoutManager;
            listAdapter = recyclerView.GetAdapter() as ICalendarListAdapter;
        }

        public override void OnScrolled(RecyclerView view, int dx, int dy)
        {
            base.OnScrolled(view, dx, dy);
			
			if (listAdapter is CalendarAdapter)
            {
				int lastVisibleItemPosition = layoutManager.FindLastVisibleItemPosition();
	
				// Example: with a threshold of 5 and 100 items, a last visible position of 95
				// gives 95 + 5 >= 100 and more items are requested.
				if (lastVisibleItemPosition + listAdapter.LoadingThreshold >= layoutManager.ItemCount)
				{
					recyclerView.Post(listAdapter.LoadMoreEvents);
				}
				else
				{
					int firstVisibleItemPosition = layoutManager.FindFirstVisibleItemPosition();
		
					if (firstVisibleItemPosition < listAdapter.LoadingThreshold)
					{
						recyclerView.Post(listAdapter.LoadBefore);
					}
                }
        	}
            else if (Settings.ShowDaysWithoutEntries)
			{
				int lastVisibleItemPosition = layoutManager.FindLastVisibleItemPosition();
	
				if (lastVisibleItemPosition + listAdapter.LoadingThreshold >= layoutManager.ItemCount)
				{
					recyclerView.Post(listAdapter.LoadBefore);
				}
				else
				{
					int firstVisibleItemPosition = layoutManager.FindFirstVisibleItemPosition();
		
					if (firstVisibleItemPosition < listAdapter.LoadingThreshold)
					{
						recyclerView.Post(listAdapter.LoadMoreEvents);
					}
                }
			}
			
			if (listAdapter is TimelineListAdapter timelineAdapter)
			{
				int firstVisibleItemPosition = layoutManager.FindFirstVisibleItemPosition();
				// -1 means no item is visible, as in an empty list, so the listItems lookup is
				// skipped.
				if (firstVisibleItemPosition == -1) return;
				
				ListItemModel item = timelineAdapter.listItems[firstVisibleItemPosition];
				
                // A month header at the top is replaced by the item just above it, so the reported
                // date belongs to that item; at position 0 the header itself is used.
                if (item.Type == ListItemType.Month && firstVisibleItemPosition > 0)
				{
					item = timelineAdapter.listItems[firstVisibleItemPosition - 1];
				}
				
				// Requiring dy != 0 ignores callbacks with no vertical movement, such as those
				// RecyclerView sends after a layout change.
				if (item.Date != savedDate && dy != 0)
				{
					if (view.Context is MainActivity act && act.CurrentFragment is TimelineFragment frag)
					{
						frag.SetDay(item.Date, false);
					}
				}
				
				// Stored even when nothing was reported, so the next scroll compares against the
				// latest top item.
				savedDate = item.Date;
			}
        }
    }
}
