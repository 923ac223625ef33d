/*
 * Maps one attachment of an entry (raw bytes, name, extension, position) to a row of the SQLite
 * "Media" table. It is linked to its entry by DiaryEntryId and, in memory, by the DiaryEntry
 * reference. New classifies the type from the lowercased extension, normalises that extension and
 * appends the item after the media already loaded for the entry. SetIndex and SetName set
 * PendingChanges; SetName also flags the owning entry and refreshes the bound list.
 */
using SQLite;
using Android.Net;
using MeltaRo;
using System;
using System.Linq;

namespace Diarium
{
	[Table("Media")]
	[SQLite.PreserveAttribute(AllMembers = true)]
	public class DiaryMedia : ObservableBase
	{
		public static DiaryMedia New(DiaryEntry entry, byte[] data, string name, string fileEnding)
		{
			return new DiaryMedia
			{
				Type = GetMediaType(fileEnding.ToLower()),
				Data = data,
				DiaryEntry = entry,
				DiaryEntryId = entry.DiaryEntryId,
				Name = Tools.TrimEnd(name, fileEnding),
				FileEnding = (fileEnding == "." || string.IsNullOrWhiteSpace(fileEnding)) ? ".dat" : fileEnding.ToLower(),
				Index = entry.Media.Count
			};
		}

		private static MediaType GetMediaType(string fileExt)
		{
			// The lists are checked in the order image, video, audio, and the first match wins. An
			// extension found in none of them becomes File.
			if (Helper.ImageExtensions.Contains(fileExt))
			{
				return MediaType.Image;
			}
			if (Helper.VideoExtensions.Contains(fileExt))
			{
				return MediaType.Video;
			}
			if (Helper.AudioExtensions.Contains(fileExt))
			{
				return MediaType.Audio;
			}
			return MediaType.File;
		}

		[PrimaryKey, AutoIncrement]
		public Guid DiaryMediaId { get; set; }

		[NotNull]
		public MediaType Type { get; set; }
		public byte[] Data { get; set; }

		[NotNull]
		public string Name { get; set; }

		[NotNull]
		public string FileEnding { get; set; }

		[NotNull]
		public int Index { get; set; } //0=first pic

		[NotNull]
		public DateTime DiaryEntryId { get; set; }

		internal DiaryEntry DiaryEntry { get; set; }

		internal bool PendingChanges { get; set; }
		internal string ImageUri { get; set; }
		internal string Text { get; set; }  //UI only
		internal string Link { get; set; }  //UI only

		public string FullName => Name + FileEnding;

		public string FileAudioGlyph => (Type == MediaType.Audio) ? "Ӂ" : "\uF378";	//this emoji can't be set via the "icon" XML attribute for some reason

		/// <summary>
		/// Lists every column except Data, so queries can skip the byte payload. Index is quoted
		/// because INDEX is an SQL keyword.
		/// </summary>
		public static string ColumnsWithoutData = "DiaryEntryId,Type,\"Index\",DiaryMediaId,Name,FileEnding";
		internal Android.Net.Uri FilePath { get; set; }

		public void SetIndex(int newIndex)
		{
			Index = newIndex;
			this.PendingChanges = true;
		}

		public void SetName(string newName)
		{
			if (Name != newName)
			{
				Name = newName;
				RaisePropertyChanged(nameof(FullName));
				this.PendingChanges = true;
				// Renaming flags the owning entry too, so saving the entry picks up the media
				// change. DiaryEntry must be set for this to work.
				this.DiaryEntry.PendingChanges = true;

				if (Type == MediaType.File || Type == MediaType.Audio)
				{
					//else the bound ListView doesn't get updated
					var currentIndex = DiaryEntry.AllMedia.IndexOf(this);
					// Removing the item and inserting it at the same position keeps the order
					// while making the collection raise change events.
					DiaryEntry.AllMedia.Remove(this);
					DiaryEntry.AllMedia.Insert(currentIndex, this);
				}
			}
		}

        internal bool FirstIndex { get; set; }

		internal string Month => Tools.ToMonthYearStringFixed(DiaryEntryId);

		internal bool HasText => !string.IsNullOrEmpty(Text);

		internal bool ShowSourceIcon => IsSocialMedia || Type == MediaType.CameraRoll;

		internal bool IsVideo
		{
			// An explicitly assigned value takes precedence; while it is null, the value is
			// derived from Type.
			get => isVideo ?? Type == MediaType.Video;
			set => isVideo = value;
		}
		bool? isVideo;

		public bool IsSocialMedia => Type == MediaType.Instagram || Type == MediaType.Strava || Type == MediaType.Untappd;

		/// <summary>
		/// Only Strava and Untappd items get a colour; every other type returns null.
		/// </summary>
		public string BackgroundColor => Type switch
		{
			MediaType.Strava => "#FC4C02",
			MediaType.Untappd => "#FFC000",
			_ => null
		};
	}
}
