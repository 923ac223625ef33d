/*
 * Plain data classes describing an exported journal. A root holds an array of entries, and each
 * entry carries text, a creation date, tags, an optional location and lists of photo, audio and
 * video references, each identified by identifier and md5.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using SQLite;

namespace Diarium
{
	[PreserveAttribute(AllMembers = true)]
	public class DayOneLocation
	{
		public double? longitude { get; set; }
		public double? latitude { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class DayOnePhoto
	{
		public string identifier { get; set; }
		public string md5 { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class DayOneAudio
	{
		public string identifier { get; set; }
		public string md5 { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class DayOneEntry
	{
		public List<DayOneAudio> audios { get; set; }
		public List<DayOnePhoto> photos { get; set; }
		public List<DayOneVideo> videos { get; set; }
		public List<String> tags { get; set; }
		public DayOneLocation location { get; set; }
		public DateTime creationDate { get; set; }
		public string text { get; set; }

		/// <summary>
		/// ToLocalTime treats a creationDate of Unspecified kind as UTC, and returns a value
		/// already of Local kind unchanged.
		/// </summary>
		public DateTime LocalDateTime => creationDate.ToLocalTime();
	}

	[PreserveAttribute(AllMembers = true)]
	public class DayOneVideo
	{
		public string type { get; set; }
		public string identifier { get; set; }
		public string md5 { get; set; }
	}

	[PreserveAttribute(AllMembers = true)]
	public class DayOne
	{
		public DayOneEntry[] entries { get; set; }
	}
}
