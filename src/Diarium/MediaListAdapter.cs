/*
 * Feeds an entry's media collection to a RecyclerView as tiles and lets the user reorder the
 * leading image-like items by dragging. The item's MediaType travels as the view type:
 * GetItemViewType exposes it, and OnCreateViewHolder turns it back into a file/audio holder or an
 * image holder. That holder's class then picks the binding branch in OnBindViewHolder. Reordering
 * works directly on the shared ObservableCollection, one neighbouring step at a time, and flags
 * the owning entry as changed. Every holder reports clicks and long clicks with its current
 * adapter position.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using Google.Android.Material.ImageView;
using MeltaRo;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Diarium
{
    public class MediaListAdapter : RecyclerView.Adapter, IItemTouchHelperAdapter
    {
        /// <summary>
        /// The live collection shown by the adapter; OnItemMove reorders it in place, so whoever
        /// holds the same collection sees the new order.
        /// </summary>
        private ObservableCollection<DiaryMedia> items;
        /// <summary>
        /// Glide request manager that loads the thumbnails; OnViewRecycled also uses it to cancel
        /// loads for reused tiles.
        /// </summary>
        private RequestManager glide;
        /// <summary>
        /// Click callbacks handed to each holder, which calls them with the tapped item view and
        /// its position at the moment of the tap.
        /// </summary>
        private Action<View, int> onClick;
        private Action<View, int> onLongClick;

        public MediaListAdapter(ObservableCollection<DiaryMedia> items, RequestManager glide,
                                Action<View, int> onClick, Action<View, int> onLongClick)
        {
            this.items = items;
            this.glide = glide;
            this.onClick = onClick;
            this.onLongClick = onLongClick;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var layoutInflater = LayoutInflater.From(parent.Context);
            switch ((MediaType)viewType)
            {
                // Audio and File share the row layout with an icon and a name; any other type,
                // including Video, CameraRoll and the social feeds, gets the image tile.
                case MediaType.Audio:
                case MediaType.File:
                    return new MediaListFileAudioViewHolder(
                        layoutInflater.Inflate(Resource.Layout.item_col_file_audio, parent, false), onClick, onLongClick);
                default:
                    return new MediaListImageViewHolder(
                        layoutInflater.Inflate(Resource.Layout.item_col_image, parent, false), onClick, onLongClick);
            }
        }

        public override int GetItemViewType(int position)
        {
            // The enum value is the view type, so recycled holders are only shared between items
            // of the same MediaType, and OnCreateViewHolder can cast it back.
            return (int)items[position].Type;
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            base.OnViewRecycled(holder);
            if (holder is MediaListImageViewHolder imageViewHolder)
            {
                // Clearing the Glide request cancels a load still in flight, so an old picture
                // does not land in the tile after it is reused for another item.
                glide.Clear(imageViewHolder.Image);
            }
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var media = items[position];
            try
            {
                if (!SimpleItemTouchHelperCallback.NonDraggableMediaTypes.Contains(media.Type))
                {
                    (holder as MediaListViewHolder).ItemView.SetOnLongClickListener(null);
                }

                if (holder is MediaListFileAudioViewHolder fileAudioViewHolder)
                {
                    // Given the mapping in OnCreateViewHolder, any non-File type reaching this
                    // holder is Audio.
                    fileAudioViewHolder.Image.SetImageResource(media.Type == MediaType.File ? Resource.Drawable.mr_file : Resource.Drawable.mr_audio);
                    fileAudioViewHolder.Text.Text = media.FullName;
                }
                else if (holder is MediaListImageViewHolder imageViewHolder)
                {
                    if (media.Type == MediaType.Video)
                    {
                        Helper.LoadVideoThumbnail(media.Data, imageViewHolder.Image);
                    }
                    else if (media.Type == MediaType.Image || media.Type == MediaType.Drawing)
                    {
                        Helper.AsBitmapOrGif(glide, media).Into(imageViewHolder.Image);
                    }
                    else if (media.Type == MediaType.CameraRoll)
                    {
                        imageViewHolder.SourceIcon.SetImageResource(Resource.Drawable.square_camera);
                        Helper.AsBitmapOrGif(glide, media).Into(imageViewHolder.Image);
                    }
                    else if (media.IsSocialMedia)
                    {
                        // Social posts load their ImageUri as a still bitmap and show the post
                        // text, and the badge names the network; any other social type throws
                        // here, which ends this bind early.
                        glide.AsBitmap().Load(media.ImageUri).Into(imageViewHolder.Image);
                        imageViewHolder.Text.Text = media.Text;
                        imageViewHolder.SourceIcon.SetImageResource(media.Type switch
                        {
                            MediaType.Instagram => Resource.Drawable.socials_instagram_sm,
                            MediaType.Strava => Resource.Drawable.socials_strava_sm,
                            MediaType.Untappd => Resource.Drawable.socials_untappd_sm,
                            _ => throw new ArgumentOutOfRangeException(nameof(media.Type))
                        });
                    }

                    // A stored background colour is a string that Color.ParseColor accepts, such
                    // as "#RRGGBB", and it fills the source badge. The glyph is tinted white on
                    // dark colours and otherwise with the accent-container role that Material
                    // derives from that colour for a dark scheme, which keeps it readable. Without
                    // a colour, the badge uses the app accent and ColorOnPrimary.
                    var bgColor = media.BackgroundColor;
                    if (bgColor != null)
                    {
                        var bgColorParsed = Color.ParseColor(bgColor);
                        imageViewHolder.SourceIcon.SetBackgroundColor(bgColorParsed);
                        imageViewHolder.SourceIcon.ImageTintList = ColorStateList.ValueOf(Tools.IsDarkColor(bgColorParsed.ToSystemColor()) ? Color.White :
                            new Color(Google.Android.Material.Color.MaterialColors.GetColorRoles((int)bgColorParsed, false).AccentContainer));
                    }
                    else
                    {
                        imageViewHolder.SourceIcon.SetBackgroundColor(App.AccentColor);
                        imageViewHolder.SourceIcon.ImageTintList = ColorStateList.ValueOf(Helper.ColorOnPrimary);
                    }
                    // Visibility of the badge, play circle and caption is set again on each bind,
                    // because a reused tile still holds the state of its previous item.
                    imageViewHolder.SourceIcon.Visibility = Tools.SetVisible(media.ShowSourceIcon);
                    imageViewHolder.VideoCircle.Visibility = Tools.SetVisible(media.IsVideo);
                    imageViewHolder.Text.Visibility = Tools.SetVisible(media.HasText);
                }
            }
            catch { }
        }

        /// <summary>
        /// Drops are only accepted inside the first run of items whose type is at or below Drawing
        /// in enum order. Example: three images followed by two files give a count of 3, so a move
        /// to position 3 or 4 is ignored.
        /// </summary>
        public void OnItemMove(int fromPosition, int toPosition)
        {
            if (toPosition >= items.Count(x => x.Type <= MediaType.Drawing))
            {
                return;
            }
            items[fromPosition].DiaryEntry.PendingChanges = true;

            // The dragged item bubbles to its target one neighbour at a time, so every item in
            // between moves by one place. Example: moving 0 to 2 swaps (0,1) and then (1,2), which
            // leaves the old items 1 and 2 at positions 0 and 1.
            if (fromPosition < toPosition)
            {
                for (int i = fromPosition; i < toPosition; i++)
                {
                    SwapElements(i, i + 1);
                }
            }
            else
            {
                for (int i = fromPosition; i > toPosition; i--)
                {
                    SwapElements(i, i - 1);
                }
            }
        }

        private void SwapElements(int fromPosition, int toPosition)
        {
            // Passes each of the two items, through SetIndex, the slot it moves to, then moves it
            // within the collection; ObservableCollection.Move raises a Move change for any
            // observers.
            items[fromPosition].SetIndex(toPosition);
            items[toPosition].SetIndex(fromPosition);
            items.Move(fromPosition, toPosition);
        }

        public override int ItemCount => items.Count;
    }

    /// <summary>
    /// Base holder for both media layouts: it finds the caption and image views and wires click and
    /// long click to the adapter's callbacks. It reads BindingAdapterPosition when the event fires,
    /// so the reported position follows drags; the value can be -1 (NoPosition) while the item is
    /// being removed.
    /// </summary>
    public class MediaListViewHolder : RecyclerView.ViewHolder
    {
        private Action<View, int> onLongClick;

        public ImageView Image { get; set; }
        public TextView Text { get; set; }

        public MediaListViewHolder(View itemView, Action<View, int> onClick, Action<View, int> onLongClick) : base(itemView)
        {
            this.onLongClick = onLongClick;

            Text = itemView.FindViewById<TextView>(Android.Resource.Id.Text1);
            Image = itemView.FindViewById<ImageView>(Resource.Id.image);
            itemView.Click += (sender, e) => onClick(itemView, BindingAdapterPosition);
            itemView.LongClick += ItemView_LongClick;
        }

        public void ItemView_LongClick(object sender, View.LongClickEventArgs e)
        {
            onLongClick(ItemView, BindingAdapterPosition);
        }
    }

    /// <summary>
    /// Image tile holder, which adds the source badge and the circle shown over videos.
    /// </summary>
    public class MediaListImageViewHolder : MediaListViewHolder
    {
        public ShapeableImageView SourceIcon { get; set; }
        public ImageView VideoCircle { get; set; }

        public MediaListImageViewHolder(View itemView, Action<View, int> onClick, Action<View, int> onLongClick)
            : base(itemView, onClick, onLongClick)
        {
            SourceIcon = itemView.FindViewById<ShapeableImageView>(Resource.Id.sourceIcon);
            VideoCircle = itemView.FindViewById<ImageView>(Resource.Id.videoCircle);
        }
    }

    /// <summary>
    /// Adds no views; its class alone sends binding to the icon-and-name branch.
    /// </summary>
    public class MediaListFileAudioViewHolder : MediaListViewHolder
    {
        public MediaListFileAudioViewHolder(View itemView, Action<View, int> onClick, Action<View, int> onLongClick)
            : base(itemView, onClick, onLongClick)
        {
        }
    }
}
