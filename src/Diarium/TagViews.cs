/*
 * Lists tags with their occurrence counts so they can be picked. AddTagAdapter rows show a check
 * box per tag and stay current by listening to the bound tag's PropertyChanged. They subscribe in
 * OnBindViewHolder through SetContext and unsubscribe when the row is recycled. AddTrackerAdapter
 * rows show the tag's relation text and count, filled once per bind. Taps on either kind of row go
 * to the supplied callback with the row's current position.
 */
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Diarium
{
    public class AddTagAdapter : RecyclerView.Adapter
    {
        private IList<DiaryTag> items;
        private Action<View, int> onClick;

        public AddTagAdapter(IList<DiaryTag> items, Action<View, int> onClick)
        {
            this.items = items;
            this.onClick = onClick;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new AddTagViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_select_value, parent, false), onClick);
        }
        /// <summary>
        /// Subscribes first and then fills the row, so later changes to the tag refresh it through
        /// Tag_PropertyChanged.
        /// </summary>
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as AddTagViewHolder).SetContext(items[position]);
            (holder as AddTagViewHolder).UpdateValues();
        }
        /// <summary>
        /// Detaching on recycle stops a reused row from reacting to the tag it showed before.
        /// </summary>
        public override void OnViewRecycled(Java.Lang.Object h)
        {
            base.OnViewRecycled(h);
            (h as AddTagViewHolder).SetContext(null);
        }
        public override int ItemCount => items.Count;
    }

    public class AddTagViewHolder : RecyclerView.ViewHolder
    {
        public CheckBox TagValueBox { get; set; }
        public TextView OccurrencesText { get; set; }

        private DiaryTag _tag;
        private ColorStateList defaultColor;

        /// <summary>
        /// Moves the PropertyChanged subscription from the previous tag to the new one, so a holder
        /// listens to at most one tag; passing null only detaches.
        /// </summary>
        public void SetContext(DiaryTag tag)
        {
            if (_tag != null)
            {
                _tag.PropertyChanged -= Tag_PropertyChanged;
            }
            _tag = tag;
            if (_tag != null)
            {
                _tag.PropertyChanged += Tag_PropertyChanged;
            }
        }

        /// <summary>
        /// A change to any property repaints the whole row.
        /// </summary>
        private void Tag_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateValues();
        }

        /// <summary>
        /// Needs a bound tag, because it reads _tag without a null check. The layout's own text
        /// colours are saved on the first call, before any tag colour is applied. That lets tags
        /// without a colour restore them after the view was reused for a coloured tag.
        /// </summary>
        public void UpdateValues()
        {
            TagValueBox.Text = _tag.Value;
            TagValueBox.Checked = _tag.Selected;
            OccurrencesText.Text = _tag.Occurrences.ToString();
            if (defaultColor == null)
            {
                defaultColor = OccurrencesText.TextColors;
            }
            if (_tag.Color != null)
            {
                OccurrencesText.SetTextColor(_tag.ColorStruct);
            }
            else
            {
                OccurrencesText.SetTextColor(defaultColor);
            }
        }

        public AddTagViewHolder(View itemView, Action<View, int> onClick) : base(itemView)
        {
            TagValueBox = itemView.FindViewById<CheckBox>(Resource.Id.tagValue);
            OccurrencesText = itemView.FindViewById<TextView>(Resource.Id.occurrences);
            itemView.Click += (sender, e) => onClick(itemView, BindingAdapterPosition);
        }
    }

    public class AddTrackerAdapter : RecyclerView.Adapter
    {
        private IList<DiaryTag> items;
        private Action<View, int> onClick;

        public AddTrackerAdapter(IList<DiaryTag> items, Action<View, int> onClick)
        {
            this.items = items;
            this.onClick = onClick;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            return new AddTrackerViewHolder(LayoutInflater.From(parent.Context).Inflate(Resource.Layout.item_tracker_select_tag, parent, false), onClick);
        }
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            (holder as AddTrackerViewHolder).UpdateValues(items[position]);
        }
        public override int ItemCount => items.Count;
    }

    public class AddTrackerViewHolder : RecyclerView.ViewHolder
    {
        public TextView TagText { get; set; }
        public TextView OccurrencesText { get; set; }

        /// <summary>
        /// Filled on each bind without any subscription, so changes to the tag show only when the
        /// row is bound again.
        /// </summary>
        public void UpdateValues(DiaryTag tag)
        {
            TagText.Text = tag.RelationValueFormatted;
            OccurrencesText.Text = tag.Occurrences.ToString();
        }

        public AddTrackerViewHolder(View itemView, Action<View, int> onClick) : base(itemView)
        {
            TagText = itemView.FindViewById<TextView>(Resource.Id.tagValue);
            OccurrencesText = itemView.FindViewById<TextView>(Resource.Id.occurrences);
            itemView.Click += (sender, e) => onClick(itemView, BindingAdapterPosition);
        }
    }
}
