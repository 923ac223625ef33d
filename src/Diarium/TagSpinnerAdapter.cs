/*
 * Builds the rows of the search filter's tag list. Each row is a checkbox labelled with the tag's
 * value, checked when the tag's id is in the shared SearchFilter.TagFilter, and prefixed with the
 * icon for the tag's type.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using MeltaRo;

using CheckBox = Android.Widget.CheckBox;

namespace Diarium
{
    public class TagSpinnerAdapter : ArrayAdapter<DiaryTag>
    {
        SearchFilter filter;

        public TagSpinnerAdapter(Context context, SearchFilter filter, DiaryTag[] tags) : base(context, Resource.Layout.list_item_tag_filterable, Resource.Id.list_item_tag_filterable_cb, tags)
        {
            this.filter = filter;
        }

        public override View? GetView(int position, View? convertView, ViewGroup parent)
        {
            DiaryTag tag = GetItem(position)!;
            View view = base.GetView(position, convertView, parent)!;
            CheckBox checkBox = view.FindViewById<CheckBox>(Resource.Id.list_item_tag_filterable_cb)!;
            checkBox.Text = tag.Value;
            // The check state is read from the filter on every bind, so recycled rows show the
            // right state after clicks change TagFilter.
            checkBox.Checked = filter.TagFilter.Contains(tag.DiaryTagId);
            Drawable icon = view.Resources!.GetDrawable(tag.TypeIcon, view.Context!.Theme);
            // The icon is sized to 20dp square. The bounds must be set here because
            // SetCompoundDrawables uses them rather than the drawable's own size.
            int iconSize = Tools.DpToPxRounded(20);
            icon.SetBounds(0, 0, iconSize, iconSize);
            checkBox.SetCompoundDrawables(icon, null, null, null);
            return view;
        }
    }
}
