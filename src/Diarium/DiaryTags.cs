/*
 * Defines the tag model behind the SQLite "Tags" table, which covers plain tags, people and
 * trackers. It also defines the "EntryTags" link row, which ties an entry to a tag and can carry a
 * tracked value. QueryTag carries query-only columns, and ToDiaryTag copies them into the
 * in-memory fields of a new DiaryTag. AddDiaryTag is a placeholder item whose Value is a localised
 * label. Sorting puts selected tags first, then, depending on Settings.TagSorting, higher
 * occurrence counts, then Value.
 */
using System;
using MeltaRo;
using SQLite;
using Android.Graphics;
using System.Globalization;
using Android.Views;
using Android.Content;
using static Android.Provider.Settings;

namespace Diarium
{
	public enum TagSorting
	{
		ByOccurrences,
		ByValue
	}


	[Table("Tags")]
	[SQLite.PreserveAttribute(AllMembers = true)]
	public class DiaryTag : ObservableBase, IComparable<DiaryTag>
	{
		public int CompareTo(DiaryTag other)
		{
			if (Selected && !other.Selected)
			{
				return -1;
			}

			if (!Selected && other.Selected)
			{
				return 1;
			}

			// With ByOccurrences, a tag seen 5 times against one seen 2 times gives 2 - 5 = -3, so
			// the more frequent tag sorts first. Equal counts, and the ByValue setting, fall
			// through to a culture-sensitive comparison of Value.
			if (Settings.TagSorting == TagSorting.ByOccurrences)
			{
				var occurrences = other.Occurrences - this.Occurrences;
				if (occurrences != 0)
				{
					return occurrences;
				}
			}
			return this.Value.CompareTo(other.Value);
		}

		public static DiaryTag New(string value, DiaryTagType type)
		{
			return new DiaryTag
			{
				Value = value.Trim(' '),
				Type = type,
			};
		}

		[PrimaryKey, AutoIncrement]
		public long DiaryTagId { get; set; }

		[NotNull]
		public string Value { get; set; }

		[NotNull]
		public DiaryTagType Type { get; set; }

		public string Color { get; set; }

		public string Icon { get; set; }

		internal int Occurrences { get; set; }

		internal bool Selected { get; set; }
		
		internal string RelationStringValue { get; set; }
		internal decimal RelationNumberValue { get; set; }

		/// <summary>
		/// A tracking tag with a value shows as "Value: value", for example "Weight: 72.5". Other
		/// tags show only their Value.
		/// </summary>
		public string ValueFormatted => IsTrackingTag && RelationValueFormatted != null ? Value + ": " + RelationValueFormatted : Value;

		/// <summary>
		/// Number trackers are formatted in the current culture with digit grouping and up to 20
		/// decimals, without trailing zeros; 1234.50 gives "1,234.5" in an English culture. Text
		/// trackers return the stored string.
		/// </summary>
		public string RelationValueFormatted => Type == DiaryTagType.TrackNumber ? RelationNumberValue.ToString("#,0.####################", Tools.CurrentCulture) : RelationStringValue;
		public bool IsTrackingTag => Type == DiaryTagType.TrackText || Type == DiaryTagType.TrackNumber;		
		/// <summary>
		/// A tag without a colour gets "#00FFFFFF", which is fully transparent.
		/// </summary>
		public Android.Graphics.Color ColorStruct => Tools.GetColor(Color ?? "#00FFFFFF");
		public virtual int TypeIconSmall => Type switch
		{
			DiaryTagType.Tag => Resource.Drawable.tag,
			DiaryTagType.Person => Resource.Drawable.person,
			_ => Resource.Drawable.insertEntryIcon6,
		};

		public virtual int TypeIcon => Type switch
		{
			DiaryTagType.Tag => Resource.Drawable.tagFilled,
			DiaryTagType.Person => Resource.Drawable.personFilled,
			_ => Resource.Drawable.Moodgraph,
		};

		internal bool IsSameAs(DiaryTag tag)
		{
			// Matches on type and on the value, ignoring case. The string overload below compares
			// only the value, whatever the type.
			return tag.Type == this.Type && this.Value.Equals(tag.Value, StringComparison.OrdinalIgnoreCase);
		}

		internal bool IsSameAs(string tag)
		{
			return Value.Equals(tag, StringComparison.OrdinalIgnoreCase);
		}
	}

	[SQLite.PreserveAttribute(AllMembers = true)]
	public class QueryTag : DiaryTag
	{
		public DateTime DiaryEntryId { get; set; }
		public int QueryOccurrences { get; set; }
		public string TrackingValue { get; set; }

		public DiaryTag ToDiaryTag()
		{
			return new DiaryTag
			{
				DiaryTagId = this.DiaryTagId,
				Value = this.Value,
				Type = this.Type,
				Color = this.Color,
				Icon = this.Icon,
				Occurrences = this.QueryOccurrences,								//only set in this class
				RelationStringValue = this.TrackingValue,							//only set in this class
				RelationNumberValue = this.Type == DiaryTagType.TrackNumber && this.TrackingValue != null ? decimal.Parse(TrackingValue, CultureInfo.InvariantCulture) : decimal.Zero	//only set in this class
			};
		}
	}

	[Table("EntryTags")]
	[SQLite.PreserveAttribute(AllMembers = true)]
	public class DiaryEntryDiaryTag
	{
		[NotNull]
		public DateTime DiaryEntryId { get; set; }

		[NotNull]
		public long DiaryTagId { get; set; }

		public string TrackingValue { get; set; }
	}

	[SQLite.PreserveAttribute(AllMembers = true)]
	public class AddDiaryTag : DiaryTag
	{
		public AddDiaryTag(DiaryTagType type = DiaryTagType.Tag)
		{
			Type = type;
			// The label comes from a localised string resource, chosen by the tag type.
			Value = Tools.GetString(type == DiaryTagType.Tag ? "AddTags" : "NewTracker");
		}

		public override int TypeIconSmall => Resource.Drawable.addTagIcon;
	}
}
