// Stand-in for the device's own content providers that the app queries: the calendar provider answers
// from the calendars kept in DataDirectory/calendars.json, a JSON array of
//   {"id": 1, "name": "Work", "account": "me@example.com", "color": -16744448,
//    "events": [{"id": 10, "title": "Dentist", "begin": "2026-12-10T09:00:00", "end": "2026-12-10T10:00:00", "allDay": false}]}
// (times are local; an all-day event begins at midnight of its day), and the media store from the
// pictures and videos in DataDirectory/Pictures, taken at the time their file was last written.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Database;

namespace Android.Content
{
    internal static class Providers
    {
        private sealed class Calendar
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Account { get; set; }
            public int Color { get; set; }
            public List<Event> Events { get; set; } = new List<Event>();
        }

        private sealed class Event
        {
            public int Id { get; set; }
            public string Title { get; set; }
            public DateTime Begin { get; set; }
            public DateTime End { get; set; }
            public bool AllDay { get; set; }
        }

        private static readonly string[] VideoEndings = { ".mp4", ".3gp", ".mkv", ".webm", ".mov" };

        /// <summary>The device's pictures folder, which the media store lists.</summary>
        public static string Pictures => Path.Combine(Host.DataDirectory, "Pictures");

        private static long Millis(DateTime time) => new DateTimeOffset(time.Kind == DateTimeKind.Unspecified ? DateTime.SpecifyKind(time, DateTimeKind.Local) : time).ToUnixTimeMilliseconds();

        /// <summary>The rows of a query to a provider of the device, or null for another uri.</summary>
        public static ICursor Query(Android.Net.Uri uri, string[] projection, string[] selectionArgs)
        {
            var rows = new List<Dictionary<string, object>>();
            if (uri.Authority == "com.android.calendar")
            {
                var path = Path.Combine(Host.DataDirectory, "calendars.json");
                var calendars = File.Exists(path) ? JsonSerializer.Deserialize<List<Calendar>>(File.ReadAllText(path), new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) : new List<Calendar>();
                var segments = uri.PathSegments;
                if (segments[0] == "calendars")
                {
                    rows.AddRange(calendars.Select(c => new Dictionary<string, object> { ["_id"] = c.Id, ["name"] = c.Name, ["account_name"] = c.Account, ["calendar_color"] = c.Color }));
                }
                else if (segments[0] == "instances")
                {
                    // instances/when/begin/end: the events that overlap the range, but those of the calendars the selection leaves out.
                    long begin = long.Parse(segments[2]), end = long.Parse(segments[3]);
                    rows.AddRange(calendars.Where(c => !(selectionArgs ?? Array.Empty<string>()).Contains(c.Id.ToString()))
                        .SelectMany(c => c.Events.Select(e => (Calendar: c, Event: e,
                            Begin: e.AllDay ? new DateTimeOffset(DateTime.SpecifyKind(e.Begin.Date, DateTimeKind.Utc)).ToUnixTimeMilliseconds() : Millis(e.Begin),
                            End: e.AllDay ? new DateTimeOffset(DateTime.SpecifyKind(e.Begin.Date.AddDays(1), DateTimeKind.Utc)).ToUnixTimeMilliseconds() : Millis(e.End))))
                        .Where(i => i.Begin < end && i.End > begin).OrderBy(i => i.Begin)
                        .Select(i => new Dictionary<string, object> { ["event_id"] = i.Event.Id, ["begin"] = i.Begin, ["title"] = i.Event.Title, ["displayColor"] = i.Calendar.Color, ["allDay"] = i.Event.AllDay ? 1 : 0 }));
                }
            }
            else if (uri.Authority == "media" && selectionArgs?.Length == 2)
            {
                // Images or videos taken between the two times of the selection (milliseconds, both included).
                bool video = uri.Path.Contains("/video/");
                long from = long.Parse(selectionArgs[0].Split('.')[0]), to = long.Parse(selectionArgs[1].Split('.')[0]);
                rows.AddRange((Directory.Exists(Pictures) ? Directory.GetFiles(Pictures) : Array.Empty<string>())
                    .Where(f => VideoEndings.Contains(Path.GetExtension(f).ToLowerInvariant()) == video)
                    .Select(f => (Path: f, Taken: Millis(File.GetLastWriteTime(f)))).Where(f => f.Taken >= from && f.Taken <= to).OrderBy(f => f.Taken)
                    .Select(f => new Dictionary<string, object> { ["_id"] = System.IO.Path.GetFileName(f.Path), ["_display_name"] = System.IO.Path.GetFileName(f.Path), ["datetaken"] = f.Taken }));
            }
            else if (uri.Authority != "media")
            {
                return null;
            }
            return new ListCursor(projection ?? rows.FirstOrDefault()?.Keys.ToArray() ?? Array.Empty<string>(), rows);
        }
    }
}
