/*
 * Renders diary tags and diary events as coloured chips in RecyclerViews. TagListAdapter and
 * EventListAdapter differ only in the layout they inflate and the item type they pass. Both share
 * TagListViewHolder, whose SetContext overload for each type fills the label, icon and colours.
 * The chip background takes the item's colour, and the text and icon get a contrasting tint.
 */
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Color;
using MeltaRo;
using System;
using System.Collections.Generic;

namespace Diarium
{
    public class TagListAdapter : RecyclerView.Adapter
    {
        private IList<DiaryTag> tags;
        private Action<View, int> onClick;

        public TagListAdapter(IList<DiaryTag> tags, Action<View, int> onClick)
        {
            this.tags = tags;
            this.onClick = onClick;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Every tag row uses item_tag_task; passing a null onClick gives rows that are
            // disabled.
            return TagListViewHolder.New(parent, onClick, Resource.Layout.item_tag_task);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as TagListViewHolder).SetContext(tags[position]);
        }

        public override int ItemCount => tags.Count;
    }

    public class EventListAdapter : RecyclerView.Adapter
    {
        private IList<DiaryEvent> items;
        private Action<View, int> onClick;

        public EventListAdapter(IList<DiaryEvent> items, Action<View, int> onClick)
        {
            this.items = items;
            this.onClick = onClick;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Events use item_col_event but the same holder and click handling as tags.
            return TagListViewHolder.New(parent, onClick, Resource.Layout.item_col_event);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as TagListViewHolder).SetContext(items[position]);
        }

        public override int ItemCount => items.Count;
    }

    public class TagListViewHolder : RecyclerView.ViewHolder
    {
        private TextView text;
        private ImageView icon;

        /// <summary>
        /// Looks up the label and icon by the Android Text1 and Icon ids, so every layout used with
        /// this holder needs both ids.
        /// </summary>
        public TagListViewHolder(View itemView, Action<View, int> clickListener) : base(itemView)
        {
            text = itemView.FindViewById<TextView>(Android.Resource.Id.Text1);
            icon = itemView.FindViewById<ImageView>(Android.Resource.Id.Icon);

            // Without a listener the row is disabled rather than left clickable. With one, the
            // position is read at tap time, so it matches the row's current binding.
            if (clickListener != null)
            {
                itemView.Click += (sender, e) => clickListener(itemView, BindingAdapterPosition);
            }
            else
            {
                itemView.Enabled = false;
            }
        }

        public static TagListViewHolder New(ViewGroup parent, Action<View, int> onClick, int resourceId)
        {
            return new TagListViewHolder(LayoutInflater.From(parent.Context).Inflate(resourceId, parent, false), onClick);
        }

        public void SetContext(DiaryEvent _event)
        {
            text.Text = _event.ValueFormatted;
            text.SetMaxWidth(_event.MaxWidth);
            // The icon image is only replaced when the event has one, and the view is hidden
            // otherwise, so a stale image from an earlier bind stays hidden.
            if (_event.HasIcon)
            {
                icon.SetImageResource(_event.Drawable);
            }
            icon.Visibility = Tools.SetVisible(_event.HasIcon);

            // Contrast rule shared with tags: on a dark background, text and icon are white;
            // otherwise they use the accent-container role that Material derives from the
            // background for a dark scheme.
            ItemView.BackgroundTintList = ColorStateList.ValueOf(_event.Background);
            Android.Graphics.Color color = Tools.IsDarkColor(_event.Background.ToSystemColor()) ? Android.Graphics.Color.White :
                new Android.Graphics.Color(MaterialColors.GetColorRoles((int)_event.Background, false).AccentContainer);
            icon.ImageTintList = ColorStateList.ValueOf(color);
            text.SetTextColor(color);
        }

        public void SetContext(DiaryTag tag)
        {
            text.Text = tag.ValueFormatted;
            // Tags use a fixed maximum width of 450 pixels, while events take theirs from
            // MaxWidth.
            text.SetMaxWidth(450);
            icon.SetImageResource(tag.TypeIconSmall);

            // A tag without its own colour falls back to the app accent, with ColorOnPrimary text
            // and icon; a coloured tag gets the same dark-or-accent-container rule as events.
            if (tag.Color != null)
            {
                ItemView.BackgroundTintList = ColorStateList.ValueOf(tag.ColorStruct);
                Android.Graphics.Color color = Tools.IsDarkColor(tag.ColorStruct.ToSystemColor()) ? Android.Graphics.Color.White :
                    new Android.Graphics.Color(MaterialColors.GetColorRoles((int)tag.ColorStruct, false).AccentContainer);
                icon.ImageTintList = ColorStateList.ValueOf(color);
                text.SetTextColor(color);
            }
            else
            {
                ItemView.BackgroundTintList = ColorStateList.ValueOf(App.AccentColor);
                icon.ImageTintList = ColorStateList.ValueOf(Helper.ColorOnPrimary);
                text.SetTextColor(Helper.ColorOnPrimary);
            }
        }
    }
}
