/*
 * Lists diary entries matching one filter chosen by intent extras: on-this-day for a date, a tag,
 * a single day, or a set of entry ids at a map location. OnCreate reads whichever extra is present
 * first and sets the toolbar title; OnResume queries the database for that filter, groups the
 * result by date and hands it to the timeline adapter. Tapping a day opens its details.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Google.Android.Material.AppBar;
using MeltaRo;

namespace Diarium
{
	[Activity(ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Keyboard)]
	public class EntryListActivity : AppCompatActivity, IOnDayClickListener
	{
		RecyclerView resultList;
		TextView noEntries;
		DiaryTag tag;
		DateTime onThisDayDate;
		DateTime date;
		long[] ids;

		protected override async void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.list);

			MaterialToolbar toolbar = FindViewById<MaterialToolbar>(Resource.Id.toolbar);
			toolbar.NavigationClick += (_, _) => OnBackPressed();
			(toolbar.Parent as Google.Android.Material.AppBar.AppBarLayout).SetBackgroundColor(Helper.GetToolbarColor(this));

			noEntries = FindViewById<TextView>(Resource.Id.noEntries);
			resultList = FindViewById<RecyclerView>(Resource.Id.resultList);
			resultList.HasFixedSize = true;
			resultList.SetAdapter(new TimelineListAdapter(Glide.With(this), this, false));

			resultList.AddItemDecoration(new TimelineItemDecoration(this));

			if (Intent.HasExtra("onThisDayDate"))
			{
				// The date arrives as ticks in a long extra.
				onThisDayDate = new DateTime(Intent.GetLongExtra("onThisDayDate", 0));
				toolbar.Title = $"{Tools.GetString(Resource.String.on_this_day)}: {onThisDayDate:M}";
			}
			else if (Intent.HasExtra("tag"))
			{
				// An unknown tag id falls back to an empty tag, so OnResume still takes the tag
				// branch.
				tag = DatabaseHelper.FindTag(Intent.GetLongExtra("tag", 0)) ?? new DiaryTag();
				toolbar.Title = tag.Value;
			}
			else if (Intent.HasExtra("day"))
			{
				date = new DateTime(Intent.GetLongExtra("day", 0));
				toolbar.Title = date.ToString("D");
			}
			else if (Intent.HasExtra("ids") && Intent.HasExtra("lat") && Intent.HasExtra("lon"))
			{
				ids = Intent.GetLongArrayExtra("ids");
				// The title is awaited after OnCreate returns, so it can appear after OnResume has
				// already loaded the list.
				toolbar.Title = await Helper.GetLocationName(Intent.GetDoubleExtra("lat", 0), Intent.GetDoubleExtra("lon", 0));
			}
		}

		protected override void OnResume()
		{
			base.OnResume();
			noEntries.Visibility = Android.Views.ViewStates.Gone;
			List<DateGroup> items;
			// Only one filter field is set in OnCreate; if no extra matched, date stays default
			// and the day query runs with that value.
			if (onThisDayDate != default)
			{
				items = Helper.ToDateGroupList(DatabaseHelper.GetOnThisDayEntries(onThisDayDate));
			}
			else if (tag != null)
			{
				// The tag query already returns date groups, unlike the other branches, which are
				// grouped by ToDateGroupList.
				items = DatabaseHelper.GetEntriesByTag(tag);
			}
			else if (ids != null)
			{
				items = Helper.ToDateGroupList(DatabaseHelper.GetByIds(ids));
			}
			else
			{
				items = Helper.ToDateGroupList(DatabaseHelper.GetEntriesOfDay(date, RetrieveMedia.None));
			}
			(resultList.GetAdapter() as TimelineListAdapter).UpdateData(items);
			// The empty-state text is shown only when there are no groups.
			noEntries.Visibility = Tools.SetVisible(items.Count == 0);
		}

		protected override void OnDestroy()
		{
			resultList.SetAdapter(null);
			base.OnDestroy();
		}

		public void OnDayClick(DateTime dateTime)
		{
			StartActivity(DetailsActivity.GetIntent(dateTime));
		}
	}
}
