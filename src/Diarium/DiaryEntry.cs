/*
 * Maps one diary entry to a row of the SQLite "Entries" table, keyed by its timestamp, and adds
 * change tracking, lazy loading and display helpers on top. GetForDateTime either loads the stored
 * entry with all media and copies it into the observable AllMedia collection, or calls New, which
 * fills any missing text or heading (and the tags) from the default template. The Set methods and
 * the media-ordering methods raise PendingChanges whenever something differs from what was loaded.
 * Preview images and tags are fetched from DatabaseHelper on first access and guarded by
 * PreviewPicLoaded and TagsLoaded. Media holds rows as loaded, sometimes only the first image,
 * while AllMedia and AllEvents feed the UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using SQLite;
using Android.Text;
using Android.Net;
using Android.Views;
using Android.Content;
using Android.Widget;
using Android.Gms.Maps.Model;

using Android.Graphics;
using Android.OS;
using AndroidX.Core.Content;
using AndroidX.Core.Text;
using Android.Content.Res;
using static Android.Provider.MediaStore;
using System.Runtime.CompilerServices;
using MeltaRo;
using static Android.Provider.Settings;

namespace Diarium
{
	[Table("Entries")]
	[SQLite.PreserveAttribute(AllMembers = true)]
	public class DiaryEntry : ObservableBase
	{
		/// <summary>
		/// isNewEntry tells the caller which path was taken. A new entry keeps the calendar day of
		/// dateTime but takes the current clock time, so a midnight value requested in the
		/// afternoon becomes that day at the current afternoon time.
		/// </summary>
		public static DiaryEntry GetForDateTime(DateTime dateTime, bool forceNewEntry, out bool isNewEntry)
		{
			if (!forceNewEntry)
			{
				var existingEntry = DatabaseHelper.GetEntry(dateTime, RetrieveMedia.All, true);

				if (existingEntry != null)
				{
					isNewEntry = false;
					// A freshly loaded entry starts with an empty AllMedia, so copying Media here
					// is what fills the collection the UI binds to.
					existingEntry.AllMedia.AddRange(existingEntry.Media);

					return existingEntry;
				}
			}
			isNewEntry = true;

			return New(dateTime.Date + DateTime.Now.TimeOfDay);
		}

		public static DiaryEntry New(DateTime dateTime, string text = null, int rating = 0, string heading = null, double latitude = 0d, double longitude = 0d)
		{
			// The template is read only when text or heading is missing. If the caller passes
			// both, no template is used, so no template tags are applied either.
			var template = (text == null || heading == null) ? DatabaseHelper.GetDefaultTemplate() : null;

			var result = new DiaryEntry
			{
				DiaryEntryId = dateTime,
				Text = text ?? template?.Text ?? "<p></p>",
				Heading = heading ?? template?.Heading ?? "",
				Rating = rating,
				Latitude = latitude,
				Longitude = longitude,
			};

			if (template != null)
			{
				DatabaseHelper.SaveTags(result, template.Tags);
				// The flag is cleared after the template tags are saved, so a new entry built from
				// a template starts with no pending changes.
				result.PendingChanges = false;
			}

			return result;
		}

		[PrimaryKey]
		public DateTime DiaryEntryId { get; set; }

		[NotNull]
		public string Heading { get; set; }

		[NotNull]
		public string Text { get; set; }

		[NotNull]
		public int Rating { get; set; }

		[NotNull]
		public double Latitude { get; set; }

		[NotNull]
		public double Longitude { get; set; }

		internal string NotificationString => Helper.ToNotificationId(DiaryEntryId);
		internal bool PendingChanges { get; set; }
		internal bool Deleted { get; set; }
		/// <summary>
		/// Location is unset only at 0,0, so a point on the equator or the prime meridian counts
		/// as a location.
		/// </summary>
		internal bool HasLocation => (Latitude != 0 || Longitude != 0); //0,0 is in the Atlantic off west Africa
		internal bool HasRating => Rating != 0;
		/// <summary>
		/// Builds five characters: a filled star for each position up to Rating and hollow ones
		/// after it. Rating 3 gives ★★★☆☆, any rating of 5 or more gives five filled stars, and 0
		/// gives an empty string.
		/// </summary>
		internal string RatingText => HasRating ? String.Concat(Enumerable.Range(1, 5).Select(x => Rating >= x ? '★' : '☆')) : "";

		public void SetText(string text)
		{
			// The |= keeps any earlier pending flag. These setters only ever set the flag, and
			// only when the new value differs; they never clear it.
			PendingChanges |= Text != text;
			Text = text;
		}

		public void SetHeading(string heading)
		{
			PendingChanges |= Heading != heading;
			Heading = heading;
		}

		public void SetRating(int rating)
		{
			PendingChanges |= Rating != rating;
			Rating = rating;
		}

		void SetLocation(double latitude, double longitude)
		{
			// Unlike the other setters, this marks changes even when the coordinates are
			// unchanged. It raises HasLocation so bindings on that derived property refresh.
			PendingChanges = true;
			Latitude = latitude;
			Longitude = longitude;
			RaisePropertyChanged(nameof(HasLocation));
		}

		public void AddSharedContent(List<string> textParts)
		{
			// Blank and duplicate parts are dropped first. If nothing is left, the text is not
			// touched and no change is flagged.
			textParts = textParts.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToList();

			if (textParts.Count == 0)
			{
				return;
			}

			var content = "";

			foreach (var textPart in textParts)
			{
				// A part that parses as an absolute URI becomes a link, with its original string
				// HTML-encoded for both the href and the visible text. Any other part is converted
				// by Helper.MakeHtml.
				if (System.Uri.TryCreate(textPart, UriKind.Absolute, out var uri)) //if it's a valid URL
				{
					var html = Helper.HtmlEncode(uri.OriginalString);
					content += $"<p><a href=\"{html}\">{html}</a></p>";
				}
				else
				{
					content += Helper.MakeHtml(textPart);
				}
			}
			// Placeholder text is replaced outright; otherwise an empty paragraph separates the
			// existing text from the shared content.
			SetText(((Text == "<p></p>" ? "" : Text + "<p></p>") + content));
		}

		internal bool PreviewPicLoaded { get; set; }

		public bool HasPreviewPic 
		{ 
			get
			{
				// Reading this property can hit the database on the first access, because it loads
				// the first image before checking Media.
				EnsurePreviewPicLoaded();
				return Media.Any(x => x.Type == MediaType.Image);
			}
		}

		public DiaryEntry EnsurePreviewPicLoaded()
		{
			// Skips the query once PreviewPicLoaded is true. FreeMedia resets that flag, so the
			// next access loads again.
			if (!PreviewPicLoaded)
			{
				DatabaseHelper.LoadFirstImage(this);
			}
			return this;
		}

		public void FreeMedia()
		{
			Media.Clear();
			PreviewPicLoaded = false;
		}

		public bool ShowPreviewPic => Settings.EntryPreviewMode == 1 && HasPreviewPic;

		public string ShortDayOfWeekString => Tools.GetAbbreviatedDayName(DiaryEntryId);

		public string ShortTimeString => Tools.ToShortTimeStringFixed(DiaryEntryId);

		public string GetTitleDate(bool trimYear = false, bool withTime = false)
		{
			var result = Tools.ToMediumDateStringFixed(DiaryEntryId);
			if (trimYear)
			{
				result = result.Replace(DiaryEntryId.ToString("yyyy"), DiaryEntryId.ToString("yy")); //not sure if there are cultures that don't use a 4-digit year in their default date format, which would break this...
			}
			// The result is the short weekday, a comma and the medium date. The time is appended
			// only when withTime and Settings.ShowEntryTime are both true.
			return ShortDayOfWeekString + ", " + result + (withTime && Settings.ShowEntryTime ? " " + ShortTimeString : "");
		}

		public DiaryMedia FirstImageMedia => Media.Find(x => x.Type == MediaType.Image);

		internal List<DiaryMedia> Media { get; set; } = new List<DiaryMedia>(); //uncategorized media; call DatabaseHelper.LoadFirstImage(DiaryEntry) to preload the first item

        internal List<DiaryEvent> Events { get; set; } = new List<DiaryEvent>();

        internal ObservableCollection<DiaryTag> Tags { get; set; } = new ObservableCollection<DiaryTag>();

        internal SortedObservableCollection<DiaryEvent> AllEvents { get; } = new SortedObservableCollection<DiaryEvent>();

        internal ObservableRangeCollection<DiaryMedia> AllMedia { get; } = new ObservableRangeCollection<DiaryMedia>();

		public string HeadingOrTime => HeaderVisible ? Heading : ShortTimeString;

		public bool HeaderVisible => Settings.ShowEntryHeading && !string.IsNullOrEmpty(Heading);

		public string PlainText => Helper.ToPlainText(Text);

		internal LatLng Location
		{
			get => new LatLng(Latitude, Longitude);
			set => SetLocation(value.Latitude, value.Longitude);
		}

		public ISpanned Html
		{
			get
			{
				// ReplaceListTags rewrites list markup before parsing, and the ListTagHandler
				// instance processes those tags during FromHtml.
				var result = HtmlCompat.FromHtml(ListTagHandler.ReplaceListTags(Text), HtmlCompat.FromHtmlModeCompact, null, new ListTagHandler());

				//doesn't seem to be possible to make Android not insert a trailing newline, so we do it ourselves
				if (result is IEditable editable)
				{
					var textLength = editable.Length();
					if (textLength > 0)
					{
						editable.Delete(textLength - 1, textLength);
					}
				}

				return result;
			}
		}

		public void RemoveWeather()
		{
			// The weather event is looked up in Events and removed from both collections. The sun
			// event is searched for and removed only in AllEvents, and the stored weather is then
			// removed through DatabaseHelper.
			var weatherEvent = Events.Find(x => x.Type == EventType.Weather);
			if (weatherEvent != null)
			{
				AllEvents.Remove(weatherEvent);
				this.Events.Remove(weatherEvent);
			}
			var sunEvent = AllEvents.FirstOrDefault(x => x.Type == EventType.Sun);
			if (sunEvent != null)
			{
				AllEvents.Remove(sunEvent);
			}
			DatabaseHelper.RemoveWeatherForDate(this);
		}

		internal bool TagsLoaded { get; set; }

		public List<DiaryTag> ListViewTags
		{
			get
			{
				// When tags are hidden in the timeline, an empty list is returned without touching
				// the database. Otherwise tags are loaded once, as guarded by TagsLoaded, and a
				// copy of Tags is returned.
				if (!Settings.TagsInTimeline)
				{
					return new List<DiaryTag>();
				}

				if (!TagsLoaded)
				{
					DatabaseHelper.LoadTags(this, null);
				}

				return Tags.ToList();
			}
		}

		public void SetAsCoverPhoto(DiaryMedia media)
		{
			// media must already be in AllMedia. Every item in front of it shifts its index up by
			// one, then media takes index 0 and moves to the front. For media at position 2, the
			// items at 0 and 1 become 1 and 2.
			var index = this.AllMedia.IndexOf(media);

			for (int i = 0; i < index; i++)
			{
				this.AllMedia[i].SetIndex(i + 1);
			}

			media.SetIndex(0);
			this.AllMedia.Move(index, 0);

			this.PendingChanges = true;
		}

		public void EnsureMediaIndexOrder()
		{
			var mediaIndex = 0;
			// Renumbers the items from 0 in collection order, skipping social-media and
			// camera-roll items. Indexes 0, 2, 3 become 0, 1, 2. PendingChanges is set only if at
			// least one index actually changed.
			foreach (var item in this.AllMedia.Where(x => !x.IsSocialMedia && x.Type != MediaType.CameraRoll))
			{
				if (item.Index != mediaIndex)
				{
					item.SetIndex(mediaIndex);
					this.PendingChanges = true;
				}

				mediaIndex++;
			}
		}
	}
}
