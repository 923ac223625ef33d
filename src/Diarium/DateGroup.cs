/*
 * Bundles diary entries under one grouping date, exposing that date as a month-year label through
 * Tools.
 */
using MeltaRo;
using System;
using System.Collections.Generic;

namespace Diarium
{
	public class DateGroup
	{
		public DateTime GroupingDate { get; set; }
		public String Month => Tools.ToMonthYearStringFixed(GroupingDate);
		public List<DiaryEntry> Dates { get; set; }
	}
}
