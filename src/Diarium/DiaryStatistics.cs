/*
 * Holds diary statistics as ready-formatted strings: database size, entry and media counts,
 * average rating, total and per-entry word counts, and the most used tag and most tagged person.
 */
namespace Diarium
{
	public class DiaryStatistics
	{
		public string DatabaseSize { get; set; }
		public string AmountEntries { get; set; }
		public string AmountMediaTotal { get; set; }
		public string AmountMediaImage { get; set; }
		public string AmountMediaVideo { get; set; }
		public string AmountMediaAudio { get; set; }
		public string AverageRating { get; set; }
		public string WordsTotal { get; set; }
		public string MinWordsPerEntry { get; set; }
		public string MaxWordsPerEntry { get; set; }
		public string AverageWordsPerEntry { get; set; }
		public string MostUsedTag { get; set; }
		public string MostTaggedPerson { get; set; }
	}
}
