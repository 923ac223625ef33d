/*
 * Classes that CsvHelper fills from CSV export rows during import, one class per source layout.
 * DaybookEntry reads its date with fixed formats. DaylioEntry joins a separate date and time into
 * one value.
 */
using System;
using CsvHelper.Configuration.Attributes;
using SQLite;

namespace Diarium
{
    [Preserve(AllMembers = true)]
    class DaybookEntry
    {
        /// <summary>
        /// CsvHelper tries each listed format: first a date, a hyphen and hour:minute, then an
        /// ISO-style timestamp with milliseconds and a literal Z.
        /// </summary>
        [Format(new[] { "yyyy-MM-dd-HH:mm", "yyyy-MM-dd\\THH:mm:ss.fff\\Z" })] public DateTime Date { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Daybook lists multiple images in a single string seperated by :: should be split for each individual image  
        /// </summary>
        public string Images { get; set; }
    }

    [Preserve(AllMembers = true)]
    class DaylioEntry
    {
        public DateTime full_date { get; set; }
        public string date { get; set; }
        public string weekday { get; set; }
        public string time { get; set; }
        public string mood { get; set; }
        public string activities { get; set; }
        public string note_title { get; set; }
        public string note { get; set; }

        /// <summary>
        /// full_date gives the day and the parsed time column is added to it. For example, "21:30"
        /// adds 21 h 30 min; text that TimeSpan cannot parse adds nothing, so the result is the
        /// start of full_date.
        /// </summary>
        public DateTime DateTime => full_date + (TimeSpan.TryParse(time, MeltaRo.Tools.CurrentCulture, out var d) ? d : TimeSpan.Zero);
    }
}
