/*
 * Imports diary entries from the export archives of several other diary apps into the local
 * database, with one entry built per source record and dated by that record. Each public importer
 * reads its format, then copies text, heading, location, tags, rating and media onto a DiaryEntry
 * as the format provides them. Records whose date already holds an entry are skipped. An entry is
 * saved and counted only when its PendingChanges flag is set, and progressCallback gets the
 * running count and a total. Media go through AddAttachment, and coordinates go through
 * SetLocation, which discards out-of-range values. Each importer returns the number of entries it
 * saved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Android.Content;
using Android.Gms.Maps.Model;
using Android.Net;
using AndroidX.Fragment.App;
using CsvHelper;
using MeltaRo;
using Xamarin.Essentials;
using Exception = System.Exception;

namespace Diarium
{
    public static class MigrationHelper
    {

        /// <summary>
        /// Public static and shared by every caller. It is set to true only while AddAttachment
        /// copies one file, and it is reset to false on each exit from AddAttachment, including the
        /// oversize and exception paths.
        /// </summary>
        public static bool AddMediaFromMigration;
        
        /// <summary>
        /// Each JSON file in the archive is one day record. Unlike the other importers, the
        /// existing-entry check runs per record inside the loop. The progress total is the count of
        /// all JSON files, including skipped ones.
        /// </summary>
        public static async Task<int> JourneyImport(ZipArchive archive, Action<int, int> progressCallback)
        {
            // Lets numeric fields that are stored as JSON strings, such as "1.25", still
            // deserialize into numbers.
            var options = new JsonSerializerOptions
            {
                NumberHandling = JsonNumberHandling.AllowReadingFromString
            };
            var imports = 0;
            var jsonFiles = archive.Entries.Where(x => x.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase)).ToList();
            foreach (var f in jsonFiles)
            {
                using var stream = f.Open();
                var day = await JsonSerializer.DeserializeAsync<Journey>(stream, options);
                if (DatabaseHelper.HasEntryAtDateTime(day!.DateTime))
                    continue;
                
                var entry = DiaryEntry.New(day.DateTime);
                // Text whose type is "html" is repaired as HTML. Any other type is treated as
                // plain text and converted.
                entry.SetText(day.type == "html" ? Helper.FixHtml(day.text) : Helper.MakeHtml(day.text));
                
                if(day.HasLocation)
                    SetLocation(entry, day.lat, day.lon);
                
                foreach (var photo in day.photos)
                {
                    // A name such as "abc.jpg" splits into base name "abc" and extension ".jpg".
                    // Only the piece after the first dot becomes the extension, and files whose
                    // extension is not a known image, audio or video type are ignored.
                    var split = photo.Split('.');
                    var extension = "." + split[1];
                    if (Helper.ImageExtensions.Contains(extension) 
                        || Helper.AudioExtensions.Contains(extension)
                        || Helper.VideoExtensions.Contains(extension))
                    {
                        // The archive entry is found by a name that starts with the listed name,
                        // compared case-insensitively, and the first match wins.
                        var attachment = archive.Entries.FirstOrDefault(x => x.Name.StartsWith(photo, StringComparison.InvariantCultureIgnoreCase));
                        if(attachment != null)
                            await AddAttachment(attachment, entry, split[0], extension);
                    }
                }

                var tags = day.tags.Select(x => DiaryTag.New(x, DiaryTagType.Tag)).ToList();
                if (tags.Count > 0)
                    DatabaseHelper.SaveTags(entry, tags);

                // Only exact sentiment values map to a rating. For example, 0.25 gives 1, 1 gives
                // 3 and 1.75 gives 5, while any other nonzero value such as 0.5 gives 0.
                if (day.sentiment != 0)
                {
                    entry.SetRating(day.sentiment == 0.25 ? 1
                        : day.sentiment == 0.75 ? 2 
                        : day.sentiment == 1 ? 3
                        : day.sentiment == 1.25 ? 4
                        : day.sentiment == 1.75 ? 5 : 0);
                }
                
                // A record that set nothing and added no media is skipped without a progress
                // report, so the count can end below the total.
                if (!entry.PendingChanges)
                    continue;
                
                DatabaseHelper.AddUpdateEntry(entry);
                imports++;
                progressCallback(imports, jsonFiles.Count);
            }

            return imports;
        }
        
        
        /// <summary>
        /// Reads the single XML backup, whose rows are grouped into named tables. Entry rows refer
        /// to location, attachment, tag and folder rows by uid.
        /// </summary>
        public static async Task<int> DiaroImport(ZipArchive archive, Action<int, int> progressCallback)
        {
            var xmlFile = archive.Entries.FirstOrDefault(x => x.Name.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase));
            if (xmlFile == null)
            {
                // Without an XML file, an archive holding .denc entries is reported as encrypted,
                // and any other archive gets a message asking for the regular backup zip. Both
                // cases throw MigrationException before anything is imported.
                var encrypted = archive.Entries.Any(x => x.Name.EndsWith(".denc"));
                throw new MigrationException(
                    encrypted
                        ? "The Diaro backup is encrypted and cannot be imported. Please import an unencrypted backup file."
                        : "Please use the .zip file that is being created by Diaro using the \"Backup & restore\" option.");
            }
            
            await using var xmlStream = xmlFile.Open();
            var sr = new StreamReader(xmlStream);
            // These numeric character references stand for control characters that XML 1.0 does
            // not allow, so the serializer would reject the document. A bare ampersand between
            // spaces is escaped for the same reason.
            var xml = (await sr.ReadToEndAsync())
                .Replace("&#11;", "")
                .Replace("&#14;", "")
                .Replace("&#26;", "")
                .Replace("&#07;", "")
                .Replace(" & ", " &amp; ");
            using var xmlReader = new StringReader(xml);
            
            var serializer = new XmlSerializer(typeof(Diaro));
            var result = (Diaro) serializer.Deserialize(xmlReader)!;

            // Maps each table name to its rows, and duplicate table names make ToDictionary throw.
            // The entries table and, for entries with a location uid, the locations table are read
            // with the indexer. The attachment, tag and folder tables are optional and fetched
            // with TryGetValue.
            var diaryTables = result.Table.ToDictionary(x => x.Name, x => x.R);
            var entries = diaryTables["diaro_entries"];
            // Records whose date already has an entry are filtered out before anything is saved,
            // so the progress total counts only new records.
            var days = entries.Where(day => !DatabaseHelper.HasEntryAtDateTime(day.DateTime)).ToList();
            
            var imports = 0;
            foreach (var day in days)
            {
                var entry = DiaryEntry.New(day.DateTime);

                if (day.Location_uid != "")
                {
                    // Coordinates are parsed with the invariant culture, so "52.5" reads the same
                    // under any device locale. The location is set only when the row exists and
                    // both values parse.
                    var location = diaryTables["diaro_locations"].Find(x => x.Uid == day.Location_uid);
                    
                    if (location != null && double.TryParse(location.Lat, NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude) &&
                        double.TryParse(location.Lng, NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
                    {
                        SetLocation(entry, latitude, longitude);
                    }
                }

                if (diaryTables.TryGetValue("diaro_attachments", out var attachments))
                {
                    // Only rows of type "photo" whose Entry_uid equals this record's uid are
                    // attached. They are matched to archive entries by exact file name, and
                    // missing files are skipped.
                    foreach (var a in attachments.Where(x => x.Type == "photo" && day.Uid == x.Entry_uid))
                    {
                        var media = archive.Entries.FirstOrDefault(x => x.Name == a.Filename);
                        if (media == null)
                            continue;
                    
                        var fileName = Tools.GetFileName(media.Name, out var fileExtension);
                        await AddAttachment(media, entry, fileName, fileExtension);
                    }
                }

                if (diaryTables.TryGetValue("diaro_tags", out var tagRows))
                {
                    // The Tags field is a comma-separated list of tag uids. For example, ",12,34,"
                    // yields uids 12 and 34 once empty pieces are removed. Uids with no matching
                    // row are dropped, and the rest become tags named by their title.
                    var tags = day.Tags.Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(x => tagRows.Find(y => y.Uid == x))
                        .Where(x => x != null)
                        .Select(x => DiaryTag.New(x!.Title, DiaryTagType.Tag)).ToList();
                    if (tags.Count > 0)
                        DatabaseHelper.SaveTags(entry, tags);
                }

                if (!string.IsNullOrWhiteSpace(day.Folder_uid))
                {
                    if (diaryTables.TryGetValue("diaro_folders", out var folders))
                    {
                        var folder = folders.Find(y => y.Uid == day.Folder_uid);

                        if (folder != null)
                        {
                            // The folder becomes one more tag with the folder's title. Its color
                            // is "#" followed by the upper-cased name of the color converted from
                            // the folder's hex value.
                            var tag = DiaryTag.New(folder.Title, DiaryTagType.Tag);
                            tag.Color = "#" + ColorConverters.FromHex(folder.Color).Name.ToUpper();
                            DatabaseHelper.SaveTags(entry, new List<DiaryTag>{ tag });
                        }
                    }
                }

                // The mood scale is inverted: mood 1 becomes rating 5 and mood 5 becomes rating 1.
                // A mood of "0" or an unparsable value leaves the rating unset.
                if (day.Mood != "0" && int.TryParse(day.Mood, NumberStyles.Float, CultureInfo.InvariantCulture, out var rating))
                    entry.SetRating(6 - rating);

                if (day.Title != "")
                    entry.SetHeading(day.Title);

                // The body is always treated as plain text and converted to HTML.
                entry.SetText(Helper.MakeHtml(day.Text));

                if (entry.PendingChanges)
                {
                    DatabaseHelper.AddUpdateEntry(entry);
                    progressCallback(++imports, days.Count);
                }
            }

            return imports;
        }
        
        
        /// <summary>
        /// Collects records from every JSON file first, then builds entries. Attachments are found
        /// by archive names that start with the media md5, and the body is handled as Markdown.
        /// </summary>
        public static async Task<int> DayOneImport(ZipArchive archive, Action<int, int> progressCallback)
        {
            var imports = 0;
            var entries = new List<DayOneEntry>();
            
            foreach (var f in archive.Entries.Where(x => x.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase)))
            {
                // A JSON file that fails to open or deserialize is skipped silently, so the
                // remaining files still import.
                try
                {
                    await using var stream = f.Open();
                    var result = await JsonSerializer.DeserializeAsync<DayOne>(stream);
                    entries.AddRange(result!.entries.Where(day => !DatabaseHelper.HasEntryAtDateTime(day.LocalDateTime)));
                }
                catch (Exception ex)
                {
                    // ignored
                }
            }
            
            foreach (var day in entries)
            {
                // Missing lists are replaced with empty ones so the attachment loops and link
                // removal below can iterate without null checks.
                day.photos ??= new();
                day.audios ??= new();
                day.videos ??= new();
                day.tags ??= new();
                
                var entry = DiaryEntry.New(day.LocalDateTime);
                
                if(day.location is { latitude: not null, longitude: not null })
                    SetLocation(entry, day.location.latitude.Value, day.location.longitude.Value);

                foreach (var photo in day.photos.Where(x => x.md5 != null))
                {
                    // Photos are always stored with ".jpg" and audio with ".m4a", whatever the
                    // archived file is called, and the media identifier becomes the file name.
                    var attachment = archive.Entries.FirstOrDefault(x => x.Name.StartsWith(photo.md5!, StringComparison.InvariantCultureIgnoreCase));
                    if (attachment != null)
                        await AddAttachment(attachment, entry, photo.identifier, ".jpg");
                }

                foreach (var audio in day.audios.Where(x => x.md5 != null))
                {
                    var attachment = archive.Entries.FirstOrDefault(x => x.Name.StartsWith(audio.md5!, StringComparison.InvariantCultureIgnoreCase));
                    if (attachment != null)
                        await AddAttachment(attachment, entry, audio.identifier, ".m4a");
                }

                // Videos are taken only when their type, prefixed with a dot, is a known video
                // extension, and that type is then used as the extension.
                foreach (var video in day.videos.Where(x => x.md5 != null && Helper.VideoExtensions.Contains("." + x.type)))
                {
                    var attachment = archive.Entries.FirstOrDefault(x =>
                        x.Name.StartsWith(video.md5!, StringComparison.InvariantCultureIgnoreCase));
                    if (attachment != null)
                        await AddAttachment(attachment, entry, video.identifier, "." + video.type);
                }

                var tags = day.tags.Select(x => DiaryTag.New(x, DiaryTagType.Tag)).ToList();
                if (tags.Count > 0)
                    DatabaseHelper.SaveTags(entry, tags);

                // Backslash-escaped dots are unescaped, so "1\.5" becomes "1.5". A null text
                // becomes an empty string.
                var txt = day.text?.Replace("\\.", ".") ?? "";
                
                // Embedded media links for every listed identifier are removed from the text,
                // because the files are attached separately. Photo, audio and video links each use
                // their own URL shape.
                foreach (var photo in day.photos.Select(x => x.identifier))
                    txt = txt.Replace($"![](dayone-moment://{photo})", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                foreach (var audio in day.audios.Select(x => x.identifier))
                    txt = txt.Replace($"![](dayone-moment:/audio/{audio})", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                foreach (var video in day.videos.Select(x => x.identifier))
                    txt = txt.Replace($"![](dayone-moment:/video/{video})", string.Empty, StringComparison.InvariantCultureIgnoreCase);

                
                // A first line starting with "# " becomes the heading and is cut from the body.
                // For "# Trip\nDay one" the body becomes "Day one". For "# Trip" alone, Math.Min
                // caps the slice start at 6 instead of 7, leaving an empty body.
                if (txt.StartsWith("# "))
                {
                    var heading = txt.Split('\n')[0];
                    entry.SetHeading(heading.TrimStart("# "));
                    txt = txt[Math.Min(txt.Length, heading.Length + 1)..];
                }
                
                txt = Helper.MakeHtml(txt);
                // Triple asterisks must be replaced before double and single ones. Otherwise
                // "***a***" would first match the bold pattern as "**" + "*a" + "**" and leave
                // stray asterisks.
                txt = Regex.Replace(txt, @"\*\*\*(.*?)\*\*\*", "<strong><em>$1</em></strong>");
                txt = Regex.Replace(txt, @"\*\*(.*?)\*\*", "<strong>$1</strong>");
                txt = Regex.Replace(txt, @"\*(.*?)\*", "<em>$1</em>");
                entry.SetText(txt);

                if (entry.PendingChanges)
                {
                    DatabaseHelper.AddUpdateEntry(entry);
                    progressCallback(++imports, entries.Count);
                }
            }
            return imports;
        }


        /// <summary>
        /// Parses the first CSV file in the archive with CsvHelper, one record per row, and throws
        /// if there is none. Rows whose date already has an entry are dropped up front.
        /// </summary>
        public static async Task<int> DaybookImport(ZipArchive archive, Action<int, int> progressCallback)
        {
            var csvFile = archive.Entries.FirstOrDefault(x =>
                x.Name.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase));
            if (csvFile == null)
                throw new Exception("Daybook: no .csv file in zip found");

            using var stream = csvFile.Open();
            using var reader = new StreamReader(stream);
            using var csv = new CsvReader(reader, CultureInfo.InvariantCulture);

            var imports = 0;
            var entries = csv.GetRecords<DaybookEntry>().Where(day => !DatabaseHelper.HasEntryAtDateTime(day.Date)).ToList();
            
            foreach (var day in entries)
            {
                var entry = DiaryEntry.New(day.Date);
                entry.SetText(Helper.MakeHtml(day.Text));

                // The Images column holds comma-separated file names. Each is matched to an
                // archive entry by exact name, and names with no archived file are skipped.
                foreach (var img in day.Images.Split(',', StringSplitOptions.RemoveEmptyEntries))
                {
                    var photo = archive.Entries.FirstOrDefault(x =>
                        x.Name == img);
                    if(photo != null)
                    {
                        var fileName = Tools.GetFileName(photo.Name, out var fileExtension);
                        await AddAttachment(photo!, entry, fileName, fileExtension);
                    }
                }

                if (entry.PendingChanges)
                {
                    DatabaseHelper.AddUpdateEntry(entry);
                    progressCallback(++imports, entries.Count);
                }
            }
            return imports;
        }


        /// <summary>
        /// Removes byte order mark characters from both ends of the text, so that the first header
        /// name does not begin with one, then parses it like an archived CSV.
        /// </summary>
        public static int DaylioImport(string text, Action<int, int> progressCallback)
        {
            using var textReader = new StringReader(text.Trim('\uFEFF'));
            return DaylioImport(textReader, progressCallback);
        }
        
        public static int DaylioImport(ZipArchive archive, Action<int, int> progressCallback)
        {
            var csvFile = archive.Entries.FirstOrDefault(x =>
                x.Name.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase));
            if (csvFile == null)
                throw new Exception("Daylio: no .csv file in zip found");

            using var stream = csvFile.Open();
            using var reader = new StreamReader(stream);
            return DaylioImport(reader, progressCallback);
        }
        
        /// <summary>
        /// Shared parser for both public overloads. It owns the CsvReader, and disposing it ends
        /// the reading of the supplied reader.
        /// </summary>
        private static int DaylioImport(TextReader csvReader, Action<int, int> progressCallback)
        {
            using var csv = new CsvReader(csvReader, CultureInfo.InvariantCulture);
            
            var imports = 0;
            // Rows are grouped by DateTime, so several rows for the same moment merge into one
            // entry. Groups whose date already has an entry are dropped.
            var days = csv.GetRecords<DaylioEntry>().GroupBy(x => x.DateTime, x => x)
                .Where(day => !DatabaseHelper.HasEntryAtDateTime(day.Key)).ToList();
            
            foreach (var day in days)
            {
                var entry = DiaryEntry.New(day.Key);
                // The heading is the first non-blank note title in the group, or empty if there is
                // none.
                var heading = day.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.note_title))?.note_title ?? "";
                entry.SetHeading(heading);
                // The notes of all rows are joined with a blank line between them. Aggregate needs
                // at least one element, which every GroupBy group has.
                entry.SetText(Helper.MakeHtml(day.Select(x => x.note).Aggregate((c,n) => c + "\n\n" + n)));
                // Activities are pipe-separated, for example "work|sport" gives two tags, and the
                // tags of all rows in the group are combined.
                var tags = day.SelectMany(x => x.activities.Split('|', StringSplitOptions.RemoveEmptyEntries))
                    .Select(x => DiaryTag.New(x, DiaryTagType.Tag)).ToList();
                if (tags.Count > 0)
                    DatabaseHelper.SaveTags(entry, tags);
                // Mood comes from the group's first row only. English and German labels map from 5
                // (rad or Super) down to 1 (awful or Lausig), and any other label leaves the
                // rating unset.
                var mood = day.First().mood;
                if (mood == "rad" || mood == "Super")
                    entry.SetRating(5);
                else if (mood == "good" || mood == "Gut")
                    entry.SetRating(4);
                else if (mood == "meh" || mood == "Ok")
                    entry.SetRating(3);
                else if (mood == "bad" || mood == "Schlecht")
                    entry.SetRating(2);
                else if (mood == "awful" || mood == "Lausig")
                    entry.SetRating(1);
                
                if (entry.PendingChanges)
                {
                    DatabaseHelper.AddUpdateEntry(entry);
                    progressCallback(++imports, days.Count);
                }
            }
            return imports;
        }


        /// <summary>
        /// Collects the records of every JSON file, each file holding a list, before building any
        /// entry. Unlike the other JSON-list importer, a file that fails to parse here stops the
        /// whole import.
        /// </summary>
        public static async Task<int> MemorizeImport(ZipArchive archive, Action<int, int> progressCallback)
        {
            var imports = 0;
            var entries = new List<Memorize>();
            
            foreach (var f in archive.Entries.Where(x => x.Name.EndsWith(".json", StringComparison.InvariantCultureIgnoreCase)))
            {
                using var stream = f.Open();
                var result = await JsonSerializer.DeserializeAsync<List<Memorize>>(stream);
                entries.AddRange(result!.Where(day => !DatabaseHelper.HasEntryAtDateTime(day.Date)));
            }
            
            foreach (var day in entries)
            {
                var entry = DiaryEntry.New(day.Date);
                if(day.latitude.HasValue && day.longitude.HasValue)
                    SetLocation(entry, day.latitude.Value, day.longitude.Value);

                foreach (var photo in day.photos)
                {
                    // Photo names must equal an archive entry name exactly. Audio files are looked
                    // up as md5, a dot and the extension, for example "ab12.m4a".
                    var attachment = archive.Entries.FirstOrDefault(x => x.Name == photo);
                    if(attachment != null)
                    {
                        var fileName = Tools.GetFileName(photo, out var fileExtension);
                        await AddAttachment(attachment, entry, fileName, fileExtension);
                    }
                }
                foreach (var audio in day.audio)
                {
                    var attachment = archive.Entries.FirstOrDefault(x => x.Name == $"{audio.md5}.{audio.extension}");
                    if (attachment != null)
                        await AddAttachment(attachment, entry, audio.md5, "." + audio.extension);
                }
                var tags = day.tags.Select(x => DiaryTag.New(x, DiaryTagType.Tag)).ToList();
                if (tags.Count > 0)
                    DatabaseHelper.SaveTags(entry, tags);

                // Mood and category names, when present, are saved as tags through another
                // SaveTags overload.
                if(day.moodName != null)
                    DatabaseHelper.SaveTags(entry, day.moodName);
                if(day.categoryName != null)
                    DatabaseHelper.SaveTags(entry, day.categoryName);
                
                if(!string.IsNullOrWhiteSpace(day.title))
                    entry.SetHeading(day.title);

                var txt = day.text ?? "";
                // Image links that point at an attached photo, written as "![](name)", are removed
                // from the text before it is converted to HTML.
                foreach (var photo in day.photos)
                {
                    txt = txt.Replace($"![]({photo})", string.Empty, StringComparison.InvariantCultureIgnoreCase);
                }
                entry.SetText(Helper.MakeHtml(txt));

                if (entry.PendingChanges)
                {
                    DatabaseHelper.AddUpdateEntry(entry);
                    progressCallback(++imports, entries.Count);
                }
            }
            return imports;
        }

        
        /// <summary>
        /// Treats every .md file whose path ends in a date as one day's Markdown. Files are read
        /// only after the date filter, so undated or already imported days are never opened.
        /// </summary>
        public static async Task<int> DiarlyImport(ZipArchive archive, Action<int, int> progressCallback)
        {
            var entries = archive.Entries.Select(x =>
            {
                if (!x.Name.EndsWith(".md", StringComparison.InvariantCultureIgnoreCase))
                    return null;
                
                var s = x.FullName.TrimEnd(".md").Replace('/', '-');
                // The last ten characters of the path, with slashes turned into dashes, are read
                // as the date, so "2021/05/03.md" becomes "2021-05-03". Files whose name does not
                // parse, or are shorter than a date, are dropped.
                return s.Length >= 10 && DateTime.TryParse(s.Substring(s.Length - 10), out var date)
                    ? new {ZipEntry = x, Date = date} : null;
            }).Where(x => x is { Date: { } } && !DatabaseHelper.HasEntryAtDateTime(x.Date)).ToList();
            
            int imports = 0;
            foreach (var e in entries)
            {
                using var stream = e.ZipEntry.Open();
                using var sr = new StreamReader(stream);
                var text = sr.ReadToEnd();
                var entry = DiaryEntry.New(e.Date);

                // Collects image links whose target starts with "data/". For example,
                // "data/abc.jpg" is matched against the end of an archive entry's full path and
                // attached as "abc" with ".jpg".
                var photos = Regex.Matches(text, @"!\[.*]\((?<url>data\/.*)\)");
                foreach (var m in photos)
                {
                    if (m is not Match match) continue;
                    var media = match.Groups.Values.FirstOrDefault(x => x.Name == "url");
                    if (media == null) continue;
                    var attachment = archive.Entries.FirstOrDefault(x => x.FullName.EndsWith(media.Value));
                    if (attachment == null) continue;
                    var split = media.Value.TrimStart("data/").Split('.');
                    var extension = "." + split[1];
                    await AddAttachment(attachment, entry, split[0], extension);
                }

                // The same image links are removed after their files are attached, so they do not
                // appear in the body.
                text = Regex.Replace(text, @"!\[.*]\(data\/.*\)", string.Empty);

                // Only the first map link counts. A link whose target ends in "map/52.52,-13.4"
                // yields latitude 52.52 and longitude -13.4.
                var locationMatch = Regex.Matches(text, @"\[.*\]\(diarly:\/\/map\/(?<lat>-?\d+\.?\d*),(?<lon>-?\d+\.?\d*)\)");
                
                var position = locationMatch.FirstOrDefault();
                if (position != null)
                {
                    var lat = position.Groups.Values.FirstOrDefault(x => x.Name == "lat");
                    if (lat != null)
                    {
                        var lon = position.Groups.Values.FirstOrDefault(x => x.Name == "lon");
                        if (lon != null)
                        {
                            if (double.TryParse(lat.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var latitude) 
                                && double.TryParse(lon.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var longitude))
                            {
                                SetLocation(entry, latitude, longitude);
                            }
                        }
                    }
                }
                // Every map link is removed from the text, including any after the first.
                text = Regex.Replace(text, @"\[.*\]\(diarly:\/\/map\/-?\d+\.?\d*,-?\d+\.?\d*\)", string.Empty);

                entry.SetText(Helper.MakeHtml(text));

                // Hashtags are read from the Markdown text after the link removal. For example,
                // "#travel" yields tag "travel". Only ASCII letters and digits count, so a heading
                // such as "# Title" with a space produces no tag.
                var tags = Regex.Matches(text, @"(#[a-zA-Z0-9]+)")
                    .Cast<Match>().Where(x => x is not null)
                    .Select(x => DiaryTag.New(x.Value.TrimStart('#'), DiaryTagType.Tag)).ToList();

                if (tags.Count > 0)
                    DatabaseHelper.SaveTags(entry, tags);

                if (entry.PendingChanges)
                {
                    DatabaseHelper.AddUpdateEntry(entry);
                    progressCallback(++imports, entries.Count);
                }
            }
            return imports;
        }

        
        /// <summary>
        /// Reads the whole archive entry into memory, then either attaches it through the normal
        /// image path or stores it directly on the entry. On success it marks the entry changed, so
        /// a record whose only content is media is still saved by the caller.
        /// </summary>
        private static async Task AddAttachment(ZipArchiveEntry attachment, DiaryEntry entry, string fileName, string fileExtension)
        {
            if (attachment == null)
                return;
            
            try
            {
                AddMediaFromMigration = true;
                using var photoStream = attachment.Open();
                using var memStream = new MemoryStream();
                await photoStream.CopyToAsync(memStream);
                // The size is checked only after the full copy. Larger files are dropped without
                // marking the entry changed.
                if (memStream.Length > Helper.MaxAttachmentSize)
                {
                    AddMediaFromMigration = false;
                    return;
                }
                // Images go through the regular attach routine via a temporary file and the
                // current activity. Audio, video and other types are stored as raw bytes in a new
                // DiaryMedia.
                if(Helper.MediaTypeFromExtension(fileExtension) == MediaType.Image)
                    await Helper.AttachFileAsync(Android.Net.Uri.FromFile(Tools.GetTempFile(fileName, fileExtension, memStream.ToArray())), entry, Platform.CurrentActivity as FragmentActivity, false);
                else
                    entry.Media.Add(DiaryMedia.New(entry, memStream.ToArray(), fileName, fileExtension));

                entry.PendingChanges = true;
                await Task.Delay(1);
            }
            catch (System.Exception ex)
            {
                // A failing attachment is logged and swallowed, so the import continues with the
                // next file, and the flag is still reset below.
                Tools.LogException(ex);
            }
            AddMediaFromMigration = false;
        }

        
        private static void SetLocation(DiaryEntry entry, double latitude, double longitude)
        {
            // Bounds are exclusive: latitude 90 or longitude -180 is rejected and the entry keeps
            // no location, while 52.5, 13.4 is stored.
            if (latitude is >= 90 or <= -90 || longitude is >= 180 or <= -180)
                return;
            
            entry.Location = new LatLng(latitude, longitude);
        }
    }
}
