/*
 * Shows a list of diary tags, each with its text and an occurrence-count badge tinted in the tag's
 * colour. The adapter keeps the list it is given by reference and fills a view holder per row.
 * Each holder forwards taps and long presses to the supplied callbacks along with the row's
 * current adapter position.
 */
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.Preference;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Color;
using MeltaRo;

namespace Diarium
{
    public class TagOverviewAdapter : RecyclerView.Adapter
    {
        private List<DiaryTag> tags;
        private Action<View, int> onClick;
        private Action<View, int> onLongClick;

        public TagOverviewAdapter(List<DiaryTag> tags, Action<View, int> onClick, Action<View, int> onLongClick)
        {
            this.tags = tags;
            this.onClick = onClick;
            this.onLongClick = onLongClick;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.tag_overview_item, parent, false);

            return new TagOverviewViewHolder(view, onClick, onLongClick);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            DiaryTag tag = tags[position];
            var viewHolder = holder as TagOverviewViewHolder;

            viewHolder.TagText.Text = tag.Value;

            viewHolder.TagCount.Text = tag.Occurrences.ToString();
            // Tags without a colour get a null tint, so a recycled badge shows its untinted
            // background instead of keeping the previous tag's colour.
            viewHolder.TagCount.BackgroundTintList = (tag.Color != null) ? ColorStateList.ValueOf(tag.ColorStruct) : null;
            if (tag.Color != null) {
                // Dark tag colours get white count text for contrast; lighter ones use the
                // accent-container role that MaterialColors derives from the same colour.
                if (Tools.IsDarkColor(ColorConverters.FromHex(tag.Color))) {
                    viewHolder.TagCount.SetTextColor(Color.White);
                }
                else {
                    viewHolder.TagCount.SetTextColor(new Color(MaterialColors.GetColorRoles(tag.ColorStruct, false).AccentContainer));
                }
            } else {
                // Without a tag colour the count text takes the theme's colorOnSecondaryContainer,
                // with 0 as the fallback when the attribute cannot be resolved.
                viewHolder.TagCount.SetTextColor(new Color(MaterialColors.GetColor(holder.ItemView.Context, Resource.Attribute.colorOnSecondaryContainer, 0)));
            }
        }

        public override int ItemCount => tags.Count;
    }

    public class TagOverviewViewHolder : RecyclerView.ViewHolder
    {
        public TextView TagText { get; set; }
        public TextView TagCount { get; set; }

        public TagOverviewViewHolder(View itemView, Action<View, int> onClick, Action<View, int> onLongClick) : base(itemView)
        {
            TagText = itemView.FindViewById<TextView>(Android.Resource.Id.Text1);
            TagCount = itemView.FindViewById<TextView>(Android.Resource.Id.Text2);

            // The position is read when the click happens, not when the holder is created, because
            // one holder is reused for many rows; RecyclerView reports -1 if the holder is no
            // longer bound.
            itemView.Click += (sender, e) => onClick(itemView, BindingAdapterPosition);
            itemView.LongClick += (sender, e) => onLongClick(itemView, BindingAdapterPosition);
        }
    }
}
