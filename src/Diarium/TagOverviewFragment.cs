/*
 * Shows tags, people and tracker items on three tabs of a ViewPager. Each tab reloads its list
 * from the database and builds a fresh adapter whenever the tab is selected. The pager adapter
 * creates no views: it returns the three RecyclerViews already placed inside the pager in the
 * layout. Clicks and long clicks resolve the item through the list of the currently selected tab.
 * Deleting or changing the sort order reloads that tab, and the toolbar title and empty-state text
 * follow the active tab.
 */
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Android.OS;
using Google.Android.Material.Tabs;
using MeltaRo;
using Android.Content;
using Android.Widget;
using System.Collections.Generic;
using AndroidX.ViewPager.Widget;

namespace Diarium
{
    public class TagOverviewFragment : Fragment
    {
        /// <summary>
        /// Each list is null until its tab has been selected at least once. Only tab 0 is loaded
        /// when the view is created.
        /// </summary>
        private List<DiaryTag> tags, persons, tracker;
        private RecyclerView tagsList, peopleList, trackerList;
        private TabLayout tabLayout;
        private TextView noTagsInfo;
        private ViewPager viewPager;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.tag_overview, container, false);
            noTagsInfo = v.FindViewById<TextView>(Resource.Id.noTagsInfo);

            viewPager = v.FindViewById<ViewPager>(Resource.Id.viewPager);
            viewPager.Adapter = new TagOverviewPagerAdapter();
            viewPager.PageSelected += (s, e) => OnPageSelected(e.Position);

            tabLayout = v.FindViewById<TabLayout>(Resource.Id.tab_layout);
            // The tabs are created by SetupWithViewPager, so icons can only be set after this
            // call. The indices 0 to 2 match the pager's three pages.
            tabLayout.SetupWithViewPager(viewPager);
            tabLayout.GetTabAt(0).SetIcon(Resource.Drawable.tag_new);
            tabLayout.GetTabAt(1).SetIcon(Resource.Drawable.relationships);
            tabLayout.GetTabAt(2).SetIcon(Resource.Drawable.tracker);
            tabLayout.SetBackgroundColor(Helper.GetToolbarColor(Context));

            tagsList = v.FindViewById<RecyclerView>(Resource.Id.tags);
            tagsList.HasFixedSize = true;

            peopleList = v.FindViewById<RecyclerView>(Resource.Id.people);
            peopleList.HasFixedSize = true;

            trackerList = v.FindViewById<RecyclerView>(Resource.Id.tracker);
            trackerList.HasFixedSize = true;

            OnPageSelected(0);

            return v;
        }

        public override void OnDestroyView()
        {
            // Detaching the adapters when the view is destroyed drops their references to the list
            // views.
            tagsList.SetAdapter(null);
            peopleList.SetAdapter(null);
            trackerList.SetAdapter(null);

            base.OnDestroyView();
        }

        /// <summary>
        /// Position 0 means tags, 1 means people, and any other value means tracker items of both
        /// number and text types. The same mapping appears in GetActiveCollection and in the title
        /// and info-text choices below.
        /// </summary>
        public void OnPageSelected(int position)
        {
            if (position == 0)
            {
                tags = DatabaseHelper.GetTagsByType(DiaryTagType.Tag);
                tagsList.SetAdapter(new TagOverviewAdapter(tags, Tag_Clicked, Tag_LongClicked));
            }
            else if (position == 1)
            {
                persons = DatabaseHelper.GetTagsByType(DiaryTagType.Person);
                peopleList.SetAdapter(new TagOverviewAdapter(persons, Tag_Clicked, Tag_LongClicked));
            }
            else
            {
                tracker = DatabaseHelper.GetTagsByType(new[] { DiaryTagType.TrackNumber, DiaryTagType.TrackText });
                trackerList.SetAdapter(new TagOverviewAdapter(tracker, Tag_Clicked, Tag_LongClicked));
            }

            (Activity as MainActivity).SetToolbarTitle(Tools.GetString(position == 1 ? Resource.String.persons : (position == 0 ? Resource.String.tags : Resource.String.tracker)));
            noTagsInfo.Text = Tools.GetString(position == 1 ? Resource.String.noPersonsInfo : (position == 0 ? Resource.String.noTagsInfo : Resource.String.noTrackerInfo));
            // The empty hint shows only when the list just loaded for this tab has no items.
            noTagsInfo.Visibility = Tools.SetVisible(GetActiveCollection(position).Count == 0);
        }

        private List<DiaryTag> GetActiveCollection(int position)
        {
            return position == 1 ? persons : (position == 0 ? tags : tracker);
        }

        private void Tag_Clicked(View view, int position)
        {
            // The list for the selected tab is looked up again at click time. The clicked tag's id
            // is passed as the "tag" extra.
            StartActivity(new Intent(Activity, typeof(EntryListActivity)).PutExtra("tag", GetActiveCollection(tabLayout.SelectedTabPosition)[position].DiaryTagId));
        }

        private void Tag_LongClicked(View view, int position)
        {
            // The tag is captured before the menu opens, so the delete and edit actions act on the
            // item that was long-pressed.
            var tag = GetActiveCollection(tabLayout.SelectedTabPosition)[position];
            Tools.ShowContextMenu(Activity, view, Resource.Menu.context_tag, null, (se, ev) =>
            {
                if (ev.Item.ItemId == Resource.Id.delete)
                {
                    Helper.ConfirmDelete(Tools.GetString(Resource.String.deleteTag), () =>
                    {
                        DatabaseHelper.DeleteTag(tag);
                        // After deleting, the current tab is reloaded so the list and the empty
                        // hint reflect the removal.
                        OnPageSelected(tabLayout.SelectedTabPosition);
                    });
                }
                else if (ev.Item.ItemId == Resource.Id.edit)
                {
                    Tools.ShowAllowStateLoss(EditTagDialog.NewInstance(tag), Activity.SupportFragmentManager, "edit");
                }
            });
        }

        public void ReloadTab()
        {
            OnPageSelected(tabLayout.SelectedTabPosition);
        }

        public void SetSorting(int itemId)
        {
            // The sortFreq item selects ordering by occurrences, and any other id selects ordering
            // by value. The tab is then reloaded under the new setting.
            Settings.TagSorting = itemId == Resource.Id.sortFreq ? TagSorting.ByOccurrences : TagSorting.ByValue;
            OnPageSelected(tabLayout.SelectedTabPosition);
        }
    }

    public class TagOverviewPagerAdapter : PagerAdapter
    {
        public override int Count => 3;

        /// <summary>
        /// The views are looked up by id in the pager itself. Positions outside 0 to 2 throw.
        /// </summary>
        public override Java.Lang.Object InstantiateItem(ViewGroup collection, int position)
        {
            int resId;
            switch (position)
            {
                case 0: resId = Resource.Id.tags; break;
                case 1: resId = Resource.Id.people; break;
                case 2: resId = Resource.Id.tracker; break;
                default: throw new System.ArgumentOutOfRangeException(nameof(position));
            }

            return collection.FindViewById(resId);
        }

        public override bool IsViewFromObject(View view, Java.Lang.Object @object)
        {
            return view == (View)@object;
        }

        /// <summary>
        /// Left empty so the three fixed child views are never removed from the pager.
        /// </summary>
        public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object obj)
        {
        }
    }
}
