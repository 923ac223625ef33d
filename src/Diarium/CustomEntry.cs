/*
 * Carries one entry's fields and turns them into a DiaryEntry, with any picture bytes as its
 * single media item.
 */
using System;

namespace Diarium;

[SQLite.Preserve(AllMembers = true)]
public class CustomEntry {
  public DateTime DiaryEntryId { get; set; }
  public byte[] Data { get; set; }
  public string Heading { get; set; }
  public string Text { get; set; }
  public int Rating { get; set; } = 0;
  public double Latitude { get; set; }
  public double Longitude { get; set; }

  public DiaryEntry ToDiaryEntry() {
    // Null heading or text become empty strings.
    var de = DiaryEntry.New(DiaryEntryId, Text ?? "", Rating, Heading ?? "", Latitude, Longitude);
    if (Data != null) {
      de.Media.Add(new DiaryMedia { Data = Data });
    }
    de.PreviewPicLoaded = true;
    return de;
  }
}
