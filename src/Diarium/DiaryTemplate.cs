/*
 * Describes a stored diary template and builds new ones whose text is a single empty paragraph;
 * GetTextToInsert prepares that text for insertion into an entry.
 */
using MeltaRo;
using SQLite;

namespace Diarium
{
	[Preserve(AllMembers = true)]
	[Table("Templates")]
	public class DiaryTemplate
	{
		public static DiaryTemplate New(string name = null) => new DiaryTemplate { Name = name ?? Tools.GetString("NewTemplate"), Heading = "", Text = "<p></p>", Tags = "" };
		public static DiaryTemplate DisabledTemplate => New(Tools.GetString("Disabled"));

		[PrimaryKey, NotNull, AutoIncrement]
		public int TemplateId { get; set; }

		[NotNull]
		public string Name { get; set; }

		[NotNull]
		public string Heading { get; set; }

		[NotNull]
		public string Text { get; set; }

		[NotNull]
		public string Tags { get; set; } = "";

		public bool IsInDatabase => TemplateId != 0;
		public bool IsDefaultTemplate => IsInDatabase && Settings.DefaultTemplateId == TemplateId;

		/// <summary>
		/// When appending to text that does not already end in an empty paragraph, one is put
		/// first: entry text "&lt;p&gt;Hi&lt;/p&gt;" gets "&lt;p&gt;&lt;/p&gt;" followed by Text.
		/// </summary>
		public string GetTextToInsert(DiaryEntry entry, bool append) => (append && !entry.Text.EndsWith("<p></p>") ? "<p></p>" : "") + Text;
	}
}
