/*
 * Decides whether a diary entry passes a search by its rating and location flags, and also holds
 * tag ids with an AND/OR choice.
 */
using System.Collections.Generic;
using MeltaRo;

namespace Diarium
{
	public class SearchFilter
	{
		public bool Rating0 { get; set; } = true;
		public bool Rating1 { get; set; } = true;
		public bool Rating2 { get; set; } = true;
		public bool Rating3 { get; set; } = true;
		public bool Rating4 { get; set; } = true;
		public bool Rating5 { get; set; } = true;
		public bool HasLoc { get; set; } = true;
		public bool HasNoLoc { get; set; } = true;
		public List<long> TagFilter { get; set; } = new List<long>();
		public bool TagFilterAndOperator { get; set; }

		public SearchFilter() { }
		public SearchFilter(bool rating0, bool rating1, bool rating2, bool rating3,bool rating4, bool rating5, bool hasLoc, bool hasNoLoc)
		{
			Rating0 = rating0;
			Rating1 = rating1;
			Rating2 = rating2;
			Rating3 = rating3;
			Rating4 = rating4;
			Rating5 = rating5;
			HasLoc = hasLoc;
			HasNoLoc = hasNoLoc;
		}

		/// <summary>
		/// True as soon as any flag is cleared or any tag is chosen; a default filter is inactive.
		/// </summary>
		public bool IsActive => !Rating0 || !Rating1 || !Rating2 || !Rating3 || !Rating4 || !Rating5 || !HasLoc || !HasNoLoc || TagFilter.Count > 0;

		/// <summary>
		/// The rating must be 0–5 with its flag set, and the entry's location state must also be
		/// allowed. Ratings outside 0–5 never pass, and the tag filter is not checked here.
		/// </summary>
		public bool IsInFilter(DiaryEntry entry)
		{
			return ((entry.Rating == 0 && Rating0) ||
				(entry.Rating == 1 && Rating1) ||
				(entry.Rating == 2 && Rating2) ||
				(entry.Rating == 3 && Rating3) ||
				(entry.Rating == 4 && Rating4) ||
				(entry.Rating == 5 && Rating5)) &&
				((entry.HasLocation && HasLoc) || (!entry.HasLocation && HasNoLoc));
		}
	}
}
