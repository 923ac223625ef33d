/*
 * Three RecyclerView holders fill the timeline list. EventHolder shows a diary entry with its day
 * labels, time, formatted text, a preview image and tags. MonthHolder shows a month and year
 * header, and DayHolder shows a day number and an abbreviated weekday. EventHolder and DayHolder
 * keep the last bound date so that a tap reports it to the optional click listener. EventHolder
 * reads its settings when it is built, prepares the text off the UI thread, and then applies the
 * result on the UI thread only if the holder still shows that date.
 */
using System;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Text;
using Android.Text;
using Bumptech.Glide;
using static MeltaRo.Tools;

namespace Diarium
{
	public class EventHolder : ListHolder
	{
		/// <summary>
		/// Read once for each holder when it is created, so a change to the setting only affects
		/// holders built later.
		/// </summary>
		private readonly bool showHeadings = Settings.ShowEntryHeading;

		/// <summary>
		/// The date of the last bound item. It is compared after the background work to drop stale
		/// results, and it is passed to the click listener.
		/// </summary>
		private DateTime day;
		private RequestManager glide;
		private ImageView imageView;
		private View imageWrapper;
		private TextView dayLabel1;
		private TextView dayLabel2;
		private TextView eventText;
		private TextView timeLabel;
		private RecyclerView tagList;

		public EventHolder(View view, RequestManager glide, IOnDayClickListener onDayClickListener)
			: base(view, ListItemType.Event)
		{
			this.glide = glide;
			// The handler reads the field at click time, so it reports the date bound most
			// recently, not the date at construction.
			view.Click += (s, e) => onDayClickListener?.OnDayClick(day);

			dayLabel1 = view.FindViewById<TextView>(Resource.Id.dayLabel1);
			dayLabel2 = view.FindViewById<TextView>(Resource.Id.dayLabel2);
			timeLabel = view.FindViewById<TextView>(Resource.Id.dayLabel3);
			eventText = view.FindViewById<TextView>(Resource.Id.eventText);
			imageView = view.FindViewById<ImageView>(Resource.Id.eventMedia);
			imageWrapper = view.FindViewById<View>(Resource.Id.eventMediaWrapper)!;
			tagList = view.FindViewById<RecyclerView>(Resource.Id.eventTagList)!;
 
			// The Flexbox layout manager is set only when tags are shown in the timeline;
			// otherwise this constructor sets no layout manager.
			if (Settings.TagsInTimeline)
			{
				tagList.SetLayoutManager(new Google.Android.Flexbox.FlexboxLayoutManager(tagList.Context));
			}
			tagList.HasFixedSize = true;

			var fontsize = Settings.FontSize;
			eventText.TextSize = (float)fontsize - 1;
			timeLabel.Visibility = SetVisible(Settings.ShowEntryTime);
			if (!Settings.UseExpandedTimelineStyle)
				eventText.SetMaxLines(fontsize < 12 ? 7 : (fontsize < 14 ? 6 : 5));
			if (FontDownloadHelper.DefaultFontMap == null)
				eventText.Typeface = FontDownloadHelper.CurrentTypeface;
		}

		public override void BindView(ListItemModel item)
		{
			day = item.Date;
			// We do the heavy lifting in a thread:
			Task.Run(() =>
			{
				// Every entry value used below comes from this returned entry.
				var entry = item.Entry.EnsurePreviewPicLoaded();
				var firstImg = entry.FirstImageMedia;
				// The heading is encoded before it goes into HTML, so markup characters in it show
				// as typed.
				var heading = showHeadings && !string.IsNullOrEmpty(entry.Heading) ? HtmlCompat.FromHtml($"<h6>{ Helper.HtmlEncode(entry.Heading) }</h6>", HtmlCompat.FromHtmlModeCompact) : null;
				// Without a heading the entry's HTML is used unchanged; otherwise the h6 heading
				// is placed in front of it.
				var formattedText = heading == null ? entry.Html : TextUtils.ConcatFormatted(heading, entry.Html);
				var tags = entry.ListViewTags;

				RunOnUiThread(() =>
				{
					// A recycled holder may have been rebound to another date while the work ran.
					// In that case this older result is dropped so that it cannot overwrite the
					// newer binding.
					if (day != item.Date)
					{
						return;
					}

					imageWrapper.Visibility = SetVisible(firstImg != null);
					eventText.TextFormatted = formattedText;
					dayLabel1.Text = entry.DiaryEntryId.Day.ToString();
					dayLabel2.Text = entry.ShortDayOfWeekString;
					timeLabel.Text = day.ToShortTimeStringFixed();
					var hasTags = tags.Count > 0;
					tagList.Visibility = SetVisible(hasTags);
					// With no tags the adapter is set to null, so the previous item's tags are not
					// kept.
					tagList.SetAdapter(hasTags ? new TagListAdapter(tags, null) : null);
					if (hasTags) tagList.SuppressLayout(true);

					// Clearing cancels any load from an earlier binding, so an old picture does
					// not show up in the reused view.
					if (firstImg != null)
						glide.AsBitmap().Load(firstImg.Data).Into(imageView);
					else
						glide.Clear(imageView);
				});
			});
		}
	}

	public class MonthHolder : ListHolder
	{
		private readonly TextView header;

		public MonthHolder(View itemView)
			: base(itemView, ListItemType.Month)
		{
			// The item view itself must be a TextView; otherwise header is null.
			header = itemView as TextView;
			// The tint is the theme's tertiary color (0 if the attribute is not resolved) at alpha
			// 140 out of 255.
			itemView.BackgroundTintList = ColorStateList.ValueOf(WithAlpha(new Android.Graphics.Color(Google.Android.Material.Color.MaterialColors.GetColor(header.Context, Resource.Attribute.colorTertiary, 0)), 140));
		}
		public override void BindView(ListItemModel item)
		{
			header.Text = item.Date.ToMonthYearStringFixed();
		}
	}

	public class DayHolder : ListHolder
	{
		private DateTime day;
		private TextView dayLabel1;
		private TextView dayLabel2;

		public DayHolder(View itemView, IOnDayClickListener onDayClickListener)
			: base(itemView, ListItemType.Day)
		{
			itemView.Click += (s, e) => onDayClickListener?.OnDayClick(day);
			dayLabel1 = itemView.FindViewById<TextView>(Resource.Id.dayLabel1);
			dayLabel2 = itemView.FindViewById<TextView>(Resource.Id.dayLabel2);
		}

		public override void BindView(ListItemModel item)
		{
			// Stored for the click handler set in the constructor.
			day = item.Date;
			dayLabel1.Text = day.Day.ToString();
			dayLabel2.Text = day.GetAbbreviatedDayName();
		}
	}
}
