/*
 * Lets the user edit a search filter's rating, location and tag criteria, then refreshes the
 * search results. The filter and the search fragment arrive through the constructor rather than
 * through arguments. A fragment rebuilt by the system goes through the parameterless constructor
 * and has neither of them, so it marks itself as recreated, returns a plain dialog and dismisses
 * itself. Checkbox values are copied into the filter only on Done. Tag choices, by contrast, go
 * into filter.TagFilter on each click.
 */
using Android.OS;

using AndroidX.Fragment.App;

using Google.Android.Material.Dialog;

using MeltaRo;

using System.Collections.Generic;

using static Android.Widget.AdapterView;

using AlertDialog_Builder = AndroidX.AppCompat.App.AlertDialog.Builder;

using CheckBox = Android.Widget.CheckBox;
using ListView = Android.Widget.ListView;

namespace Diarium
{
    public class FilterDialog : DialogFragment
    {
        /// <summary>
        /// Set only by the parameterless constructor, which the framework uses when it restores the
        /// fragment.
        /// </summary>
        bool recreated;

        /// <summary>
        /// The same list backs the adapter built from tags.ToArray(), so a list position indexes
        /// both of them.
        /// </summary>
        List<DiaryTag> tags = DatabaseHelper.GetAllTagsAlphabeticallyExcept(new List<DiaryTag>());

        SearchFilter filter;

        SearchFragment searchFragment;

        ListView tagsFilterList;

        public FilterDialog(SearchFilter filter, SearchFragment searchFragment)
        {
            this.filter = filter;
            this.searchFragment = searchFragment;
        }

        public FilterDialog() => recreated = true;

        /// <summary>
        /// A restored instance is closed as soon as its dialog is set up, because it has no filter
        /// to work on.
        /// </summary>
        public override void SetupDialog(Android.App.Dialog dialog, int style)
        {
            base.SetupDialog(dialog, style);
            if (recreated)
            {
                DismissAllowingStateLoss();
            }
        }

        public override Android.App.Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            if (recreated)
            {
                // Returns the default dialog without touching filter or searchFragment, which are
                // unset in a restored instance.
                return base.OnCreateDialog(savedInstanceState);
            }
            var view = Android.Views.LayoutInflater.From(Activity).Inflate(Resource.Layout.dialog_search_filter, null)!;
            CheckBox rating0Cb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_rating_0_cb)!;
            CheckBox rating1Cb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_rating_1_cb)!;
            CheckBox rating2Cb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_rating_2_cb)!;
            CheckBox rating3Cb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_rating_3_cb)!;
            CheckBox rating4Cb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_rating_4_cb)!;
            CheckBox rating5Cb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_rating_5_cb)!;
            CheckBox locCb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_location_loc_cb)!;
            CheckBox noLocCb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_location_no_loc_cb)!;
            CheckBox andOpCb = view.FindViewById<CheckBox>(Resource.Id.dialog_search_tags_and_cb)!;
            tagsFilterList = view.FindViewById<ListView>(Resource.Id.dialog_search_tags_lv)!;
            tagsFilterList.ItemClick += TagsFilterList_ItemClick;
            // The adapter reads filter.TagFilter to draw each row's check state, so it must share
            // this same filter object.
            tagsFilterList!.Adapter = new TagSpinnerAdapter(Activity!, filter, tags.ToArray());
            rating0Cb.Checked = filter.Rating0;
            rating1Cb.Checked = filter.Rating1;
            rating2Cb.Checked = filter.Rating2;
            rating3Cb.Checked = filter.Rating3;
            rating4Cb.Checked = filter.Rating4;
            rating5Cb.Checked = filter.Rating5;
            locCb.Checked = filter.HasLoc;
            noLocCb.Checked = filter.HasNoLoc;
            andOpCb.Checked = filter.TagFilterAndOperator;
            return new MaterialAlertDialogBuilder(Activity!).SetView(view)!.SetTitle(Resource.String.filter_dialog_title)!
                .SetPositiveButton(Resource.String.done, (se, ev) =>
                {
                    filter.Rating0 = rating0Cb.Checked;
                    filter.Rating1 = rating1Cb.Checked;
                    filter.Rating2 = rating2Cb.Checked;
                    filter.Rating3 = rating3Cb.Checked;
                    filter.Rating4 = rating4Cb.Checked;
                    filter.Rating5 = rating5Cb.Checked;
                    filter.HasLoc = locCb.Checked;
                    filter.HasNoLoc = noLocCb.Checked;
                    filter.TagFilterAndOperator = andOpCb.Checked;
                    // Ratings, location and the AND flag are applied only here. No cancel button
                    // is added, so leaving the dialog any other way drops these checkbox changes.
                    searchFragment.ShowSearchResults();
                })!
                .Create()!;
        }

        void TagsFilterList_ItemClick(object? sender, ItemClickEventArgs e)
        {
            DiaryTag tag = tags[e.Position];
            CheckBox cb = e.View!.FindViewById<CheckBox>(Resource.Id.list_item_tag_filterable_cb)!;
            // The row's checkbox is toggled by hand on each item click, and TagFilter is updated
            // to match its new state at once rather than on Done.
            cb.Checked = !cb.Checked;
            if (cb.Checked)
            {
                filter.TagFilter.Add(tag.DiaryTagId);
            }
            else
            {
                filter.TagFilter.Remove(tag.DiaryTagId);
            }
        }
    }
}
