using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace Diarium
{
    /// <summary>
    /// Reads the first version of the Diarium database.
    /// </summary>
    [Table("DiaryMedia"), Preserve(AllMembers = true)]
    public class DiaryMediaV1
    {
        /// <summary>
        /// Gets or sets the ID of the media.
        /// </summary>
        [PrimaryKey]
        public int DiaryMediaId { get; set; }
        /// <summary>
        /// Gets the type of the media.
        /// </summary>
        [NotNull]
        public MediaType Type { get; set; }
        /// <summary>
        /// Gets or sets the contents of the media.
        /// </summary>
        public byte[] Data { get; set; }
        /// <summary>
        /// Gets or sets the description of the media.
        /// </summary>
        [NotNull]
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the filename of the media.
        /// </summary>
        [NotNull]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the file ending of the media type.
        /// </summary>
        [NotNull]
        public string FileEnding { get; set; }
        /// <summary>
        /// Gets or sets the zero-based index of the media in the list of medias.
        /// </summary>
        [NotNull]
        public int Index { get; set; }
        /// <summary>
        /// Gets or sets the ID of the <see cref="DiaryEntry"/> this media belongs to.
        /// </summary>
        public DateTime DiaryEntryId { get; set; }
    }

    [Table("DiaryTags"), Preserve(AllMembers = true)]
    public class DiaryTagV1
    {
        [PrimaryKey]
        public string DiaryTagId { get; set; }
    }
    [Table("DiaryEntryDiaryTags"), Preserve(AllMembers = true)]
    public class DiaryEntryDiaryTagV1
    {
        public DateTime DiaryEntryId { get; set; }
        public string DiaryTagId { get; set; }
    }

    public static class MigrationV1
    {
        public static void Migrate(string sourcePath)
        {
            // Clears any leftover rebuild file so the new database always starts empty instead of
            // appending to a half-finished earlier run.
            File.Delete(App.DatabaseBackupPath);

            using (SQLiteConnection oldDb = new SQLiteConnection(sourcePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, false))
            using (SQLiteConnection newDb = new SQLiteConnection(App.DatabaseBackupPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true))
            {
                // An index on the description speeds up the media copy below
                oldDb.CreateIndex<DiaryMediaV1>(x => x.Description);

                // All copying runs in one transaction on the new file, so a failure leaves the
                // source untouched and the rebuild discarded before the swap below.
                newDb.RunInTransaction(() =>
                {
                    // Create new tables
                    newDb.CreateTable<DiaryEntry>();
                    newDb.CreateTable<DiaryEntryDiaryTag>();
                    newDb.CreateTable<DiaryEvent>();
                    newDb.CreateTable<DiaryMedia>();
                    newDb.CreateTable<DiaryTag>();
                    newDb.CreateTable<DiaryTemplate>();

                    // Convert entries
                    var entries = oldDb.Query<DiaryEntry>("SELECT * FROM DiaryEntries");
                    // Null text or heading becomes an empty string, so the current entry columns
                    // only receive non-null values.
                    foreach (DiaryEntry entry in entries)
                    {
                        if (entry.Text == null)
                            entry.Text = "";
                        if (entry.Heading == null)
                            entry.Heading = "";
                    }
                    newDb.InsertAll(entries);

                    // Convert calendar events
                    var eventsOld = oldDb.Query<DiaryEvent>("SELECT * FROM DiaryEvents");
                    // Keeps only the first event for each pair of entry and type; any later
                    // duplicates of the same pair are dropped.
                    var events = eventsOld.GroupBy(x => (x.DiaryEntryId, x.Type)).Select(x => x.First());
                    newDb.InsertAll(events);

                    // Convert tags
                    var newTags = oldDb.Table<DiaryTagV1>().ToDictionary(x => x.DiaryTagId,
                        x => DiaryTag.New(x.DiaryTagId.TrimStart('\u200B'), x.DiaryTagId.StartsWith('\u200B') ? DiaryTagType.Person : DiaryTagType.Tag));
                    // Loaded once into memory so the per-tag filter below does not query the old
                    // database repeatedly.
                    var oldEntryTagMap = oldDb.Table<DiaryEntryDiaryTagV1>().ToList();
                    foreach (var oldTag in newTags)
                    {
                        // A hidden tag is stored with a leading U+200B. Trimming it makes both
                        // forms of the old ID match the new tag's value.
                        IEnumerable<DiaryEntryDiaryTagV1> oldMap = oldEntryTagMap.Where(x => x.DiaryTagId.TrimStart('\u200B') == oldTag.Value.Value);
                        // Tags with no entry link are not copied at all.
                        if (oldMap.Any())
                        {
                            newDb.Insert(oldTag.Value);
                            foreach (var map in oldMap)
                                newDb.Insert(new DiaryEntryDiaryTag() { DiaryTagId = oldTag.Value.DiaryTagId, DiaryEntryId = map.DiaryEntryId });
                        }
                    }

                    // Convert media
                    var medias = oldDb.Query<DiaryMediaV1>("SELECT DiaryEntryId,Description,Type,Name,\"Index\",FileEnding FROM DiaryMedia");
                    foreach (var media in medias)
                    {
                        // Rows without a description are skipped, because the description becomes
                        // the new media ID.
                        if (media.Description != null)
                        {
                            // The old description is written as DiaryMediaId. The BLOB update
                            // below joins on that value, and missing names and endings get the
                            // defaults "attachment" and ".dat".
                            newDb.Execute("INSERT INTO Media(DiaryMediaId,DiaryEntryId,Type,Name,\"Index\",FileEnding) VALUES(?,?,?,?,?,?)",
                                media.Description, media.DiaryEntryId, media.Type, media.Name ?? "attachment", media.Index, media.FileEnding ?? ".dat");
                        }
                    }

                    // Copy BLOBs (update the media with the raw data from the original database)
                    newDb.Execute("ATTACH ? AS AM", sourcePath);
                    // Each new row fetches its bytes from the old row whose description equals its
                    // ID. If no old row matches, Data becomes NULL.
                    newDb.Execute("UPDATE Media SET Data = (SELECT Data FROM AM.DiaryMedia WHERE Description = Media.DiaryMediaId)");

                    // Update version
                    newDb.Execute("PRAGMA user_version = 1");
                });

                // SQLite refuses DETACH inside an open transaction, so the detach waits until the
                // transaction has committed.
                newDb.Execute("DETACH AM");
            }

            // Both connections are disposed before this point, so neither file is held open during
            // the swap.
            try
            {
                // File.Replace can throw IOException, for example when the files are on different
                // volumes. The fallback then overwrites the source with a plain copy.
                File.Replace(App.DatabaseBackupPath, sourcePath, null);
            }
            catch (IOException)
            {
                File.Copy(App.DatabaseBackupPath, sourcePath, true);
            }
            File.Delete(App.DatabaseBackupPath);
        }
    }
}
