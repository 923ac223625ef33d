/*
 * Rewrites the Text of every stored entry and template with the result of Helper.MakeHtml,
 * applying all updates inside one transaction.
 */
using System.Linq;
using SQLite;

namespace Diarium
{
    public static class MigrationV2
    {
        public static void Migrate(SQLiteConnection db)
        {
            // Both tables are read fully before any update, so rows are updated by id.
            var allEntries = db.Table<DiaryEntry>().ToList();
            var allTemplates = db.Table<DiaryTemplate>().ToList();
            // If any update throws, RunInTransaction rolls back and rethrows, leaving all text
            // unchanged.
            db.RunInTransaction(() =>
            {
                foreach (var entry in allEntries)
                {
                    db.Execute("UPDATE Entries SET Text=? WHERE DiaryEntryId=?", Helper.MakeHtml(entry.Text), entry.DiaryEntryId);
                }

                foreach (var template in allTemplates)
                {
                    db.Execute("UPDATE Templates SET Text=? WHERE TemplateId=?", Helper.MakeHtml(template.Text), template.TemplateId);
                }
            });
        }
    }
}
