/*
 * Shows every diary attachment in a grid whose column count follows the screen width, and opens
 * the owning entry when a tile is tapped. The fragment reloads the media list from the database on
 * each resume and passes that same list to the adapter, so click positions index both alike. The
 * adapter picks an icon layout for files and audio and a thumbnail layout for the rest, and keys
 * items by media id. Holders load pixel data only while binding and then drop it, and show a day
 * and month label only on items flagged as first.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Bumptech.Glide;
using MeltaRo;

namespace Diarium
{
	public class AttachmentsFragment : Fragment
	{
		/// <summary>
		/// Minimum tile width in dp; columns are the screen width in dp divided by this with
		/// integer division, e.g. 400 / 190 gives 2.
		/// </summary>
		const int MIN_ITEM_WIDTH = 190;
		/// <summary>
		/// Kept so Media_Clicked can map an adapter position back to an item; it is the same list
		/// the adapter holds.
		/// </summary>
		List<DiaryMedia> allMedia;
		RecyclerView resultList;
		TextView noResults;
		int spanCount;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View v = inflater.Inflate(Resource.Layout.search, container, false);

			noResults = v.FindViewById<TextView>(Resource.Id.noResults);
			noResults.Text = Tools.GetString(Resource.String.gallery_no_items);

			resultList = v.FindViewById<RecyclerView>(Resource.Id.resultList);
			resultList.HasFixedSize = true;
			// A negative margin of one dp on every side pulls the grid slightly past its
			// container's edges.
			int margin = Tools.DpToPxRounded(-1);
			(resultList.LayoutParameters as RelativeLayout.LayoutParams).SetMargins(margin, margin, margin, margin);
			spanCount = Resources.Configuration.ScreenWidthDp / MIN_ITEM_WIDTH;
			resultList.SetLayoutManager(new GridLayoutManager(Activity, spanCount));
			// The adapter starts with no data, so ItemCount is 0 until OnResume supplies the list.
			resultList.SetAdapter(new AttachmentsGridAdapter(Glide.With(this), Media_Clicked));
			return v;
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);

			// The column count is recomputed from the new width, and the layout manager is only
			// touched when the count actually differs.
			int newSpanCount = newConfig.ScreenWidthDp / MIN_ITEM_WIDTH;
			if (newSpanCount != spanCount)
			{
				(resultList.GetLayoutManager() as GridLayoutManager).SpanCount = spanCount = newSpanCount;
			}
		}

		public override void OnDestroyView()
		{
			// The adapter is detached before base teardown so the list no longer references it
			// once the view is gone.
			resultList.SetAdapter(null);
			base.OnDestroyView();
		}

		public override void OnResume()
		{
			base.OnResume();
			// Reloading on every resume picks up entries changed in other activities after
			// returning here.
			allMedia = DatabaseHelper.GetMediaForOverview();
			(resultList.GetAdapter() as AttachmentsGridAdapter).UpdateData(allMedia);
			noResults.Visibility = Tools.SetVisible(allMedia.Count == 0);
		}

		void Media_Clicked(View view, int position)
		{
			// The position is valid for allMedia because the adapter was given the very same list.
			StartActivity(DetailsActivity.GetIntent(allMedia[position].DiaryEntryId));
		}
	}

	/// <summary>
	/// Grid adapter over a list of media; the list is null until UpdateData, and clicks go to the
	/// fragment's callback with the view and its position.
	/// </summary>
	class AttachmentsGridAdapter : RecyclerView.Adapter
	{
		List<DiaryMedia> attachments;
		readonly Action<View, int> onClick;
		readonly RequestManager glide;

		public AttachmentsGridAdapter(RequestManager glide, Action<View, int> onClick)
		{
			HasStableIds = true;
			this.glide = glide;
			this.onClick = onClick;
		}

		/// <summary>
		/// Reports zero items while no list has been set, so the grid can be shown before data
		/// arrives.
		/// </summary>
		public override int ItemCount => attachments?.Count ?? 0;

		/// <summary>
		/// The stable id is the first eight bytes of the media id's byte array read as a long.
		/// </summary>
		public override long GetItemId(int position) => BitConverter.ToInt64(attachments[position].DiaryMediaId.ToByteArray(), 0);

		public override int GetItemViewType(int position)
		{
			MediaType type = attachments[position].Type;
			// View type 0 (file or audio) uses the simple layout with an icon and name; 1 (image,
			// drawing, video) uses the thumbnail layout.
			return (type == MediaType.File || type == MediaType.Audio) ? 0 : 1;
		}

		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
		{
			LayoutInflater inflater = LayoutInflater.From(parent.Context);
			return viewType switch
			{
				0 => new AttachmentHolder(inflater.Inflate(Resource.Layout.gallery_list_item_simple, parent, false), glide, onClick),
				_ => new AttachmentHolder(inflater.Inflate(Resource.Layout.gallery_list_item, parent, false), glide, onClick),
			};
		}

		public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
		{
			(holder as AttachmentHolder).BindView(attachments[position]);
		}

		public void UpdateData(List<DiaryMedia> allMedia)
		{
			attachments = allMedia;
			// A full refresh; with stable ids the list can still match existing items to their
			// views.
			NotifyDataSetChanged();
		}
	}

	public class AttachmentHolder : RecyclerView.ViewHolder
	{
		readonly ImageView image;
		readonly ImageView videoCircle;
		readonly LinearLayout dateWrapper;
		readonly TextView name, date1, date2;
		readonly RequestManager glide;

		public AttachmentHolder(View itemView, RequestManager glide, Action<View, int> onClick) : base(itemView)
		{
			this.glide = glide;
			image = itemView.FindViewById<ImageView>(Resource.Id.image);
			videoCircle = itemView.FindViewById<ImageView>(Resource.Id.videoCircle);
			dateWrapper = itemView.FindViewById<LinearLayout>(Resource.Id.dateWrapper);
			name = itemView.FindViewById<TextView>(Resource.Id.name);
			date1 = itemView.FindViewById<TextView>(Resource.Id.date1);
			date2 = itemView.FindViewById<TextView>(Resource.Id.date2);
			// BindingAdapterPosition is read when the click happens, so it reflects where the
			// holder sits now rather than where it was created.
			itemView.Click += (sender, e) => onClick(itemView, BindingAdapterPosition);
		}

		public void BindView(DiaryMedia media)
		{
			switch (media.Type)
			{
				case MediaType.Video:
					// Media data must be loaded before a thumbnail can be built from it.
					DatabaseHelper.EnsureMediaDataLoaded(media);
					videoCircle.Visibility = ViewStates.Visible;
					Helper.LoadVideoThumbnail(media.Data, image);
					break;

				case MediaType.Image:
				case MediaType.Drawing:
					DatabaseHelper.EnsureMediaDataLoaded(media);
					videoCircle.Visibility = ViewStates.Gone;
					Helper.AsBitmapOrGif(glide, media).Into(image);
					break;

				default:
					// File gets the file icon; any other type reaching here, such as audio, gets
					// the microphone icon.
					image.SetImageResource(media.Type == MediaType.File ? Resource.Drawable.file : Resource.Drawable.mic);
					name.Text = media.FullName;
					break;
			}
			// The loaded bytes are cleared after binding so the list items do not keep them; a
			// later bind loads them again.
			media.Data = null;

			// Holders are recycled, so the date label's visibility is set on every bind; only
			// items flagged FirstIndex show the day number and month.
			dateWrapper.Visibility = Tools.SetVisible(media.FirstIndex);
			if (media.FirstIndex)
			{
				date1.Text = media.DiaryEntryId.Day.ToString();
				date2.Text = media.Month;
			}
		}
	}
}
