/*
 * Shows diary entries matching the toolbar search text and the current filter, as a timeline list.
 * The host hands over the search menu item through SetupToolbar, and typing then restarts a 500 ms
 * delayer that reruns the search. Results need both the list and the search view, which can arrive
 * in either order, so OnResume and SetupToolbar each run the search only once the other half
 * exists. The filter dialog edits the shared searchFilter instance, and later searches use it.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using MeltaRo;
using System.Collections.Generic;
using AndroidX.Fragment.App;
using Bumptech.Glide;
using SearchView = AndroidX.AppCompat.Widget.SearchView;

namespace Diarium
{
    public class SearchFragment : Fragment, IOnDayClickListener, global::Android.Views.IMenuItemOnActionExpandListener
    {
		SearchFilter searchFilter = new SearchFilter();

		Delayer searchWithDelay;
		SearchView searchView;
		RecyclerView resultList;
		TextView noResults;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
            View v = inflater.Inflate(Resource.Layout.fragment_search, container, false);

			noResults = v.FindViewById<TextView>(Resource.Id.noResults);
			noResults.Text = Tools.GetString(Resource.String.noEntriesFound);

			resultList = v.FindViewById<RecyclerView>(Resource.Id.resultList);
			resultList.HasFixedSize = true;
			resultList.SetAdapter(new TimelineListAdapter(Glide.With(this), this, false));
			resultList.AddItemDecoration(new TimelineItemDecoration(Activity));

			searchWithDelay = new Delayer(500, ShowSearchResults);

			return v;
		}

		public override void OnDestroyView()
		{
			// Detaches the adapter before the base view teardown. The cast in ShowSearchResults
			// then yields null and skips the update.
			resultList.SetAdapter(null);
			base.OnDestroyView();
		}

		public override void OnResume()
		{
			base.OnResume();

			if (searchView is not null)
				ShowSearchResults();
		}

		/// <summary>
		/// Collapsing the search field leaves the screen through back navigation. Returning true
		/// lets the collapse proceed.
		/// </summary>
		public bool OnMenuItemActionCollapse(IMenuItem item)
		{
			Activity.OnBackPressed();
			return true;
		}

		public bool OnMenuItemActionExpand(IMenuItem item)
		{
			return true;
		}

		public void ShowSearchResults()
		{
			// The query is read from the search view, so this must not run before SetupToolbar has
			// set it.
			List<DateGroup> searchResult = DatabaseHelper.SearchEntries(searchView.Query, searchFilter);

			noResults.Visibility = (searchResult.Count == 0).SetVisible();

			(resultList.GetAdapter() as TimelineListAdapter)?.UpdateData(searchResult);
		}

		public void OnDayClick(DateTime dateTime)
		{
			Activity.StartActivity(DetailsActivity.GetIntent(dateTime));
		}

		public void ShowFilter()
		{
			Tools.ShowAllowStateLoss(new FilterDialog(searchFilter, this), Activity.SupportFragmentManager, "filter");
		}

		public void SetupToolbar(IMenuItem searchMenuItem)
		{
			searchMenuItem.SetOnActionExpandListener(this);
			// The field is expanded as soon as it is set up, so the user can type straight away.
			searchMenuItem.ExpandActionView();

			searchView = searchMenuItem.ActionView as SearchView;

			searchView.QueryTextChange += (s, e) => searchWithDelay.ResetAndTick();

			if (resultList != null)
				ShowSearchResults();
		}
	}
}
