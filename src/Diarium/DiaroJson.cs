/*
 * Describes XML and object shapes for imported diary records. The XML export nests data, then
 * table elements, then r rows, and every row, whatever its table, becomes a DiaroEntry. Journey
 * and Memorize are flat classes whose property names match the source fields as written. Each
 * class has a timestamp in milliseconds since the Unix epoch, which it turns into a local
 * DateTime.
 */
using System;
using System.Xml.Serialization;
using SQLite;

namespace Diarium
{
    /// <summary>
    /// Elements missing from a row leave their string properties null and leave Date at 0, so
    /// callers must tolerate partly filled rows.
    /// </summary>
    [XmlRoot(ElementName = "r"), Preserve(AllMembers = true)]
    public class DiaroEntry
    {
        [XmlElement(ElementName = "uid")]
        public string Uid { get; set; }
        [XmlElement(ElementName = "title")]
        public string Title { get; set; }
        [XmlElement(ElementName = "color")]
        public string Color { get; set; }
        [XmlElement(ElementName = "pattern")]
        public string Pattern { get; set; }
        [XmlElement(ElementName = "address")]
        public string Address { get; set; }
        [XmlElement(ElementName = "lat")]
        public string Lat { get; set; }
        [XmlElement(ElementName = "lng")]
        public string Lng { get; set; }
        [XmlElement(ElementName = "zoom")]
        public string Zoom { get; set; }
        [XmlElement(ElementName = "date")]
        public long Date { get; set; }
        [XmlElement(ElementName = "tz_offset")]
        public string Tz_offset { get; set; }
        [XmlElement(ElementName = "text")]
        public string Text { get; set; }
        [XmlElement(ElementName = "folder_uid")]
        public string Folder_uid { get; set; }
        [XmlElement(ElementName = "location_uid")]
        public string Location_uid { get; set; }
        [XmlElement(ElementName = "tags")]
        public string Tags { get; set; }
        [XmlElement(ElementName = "primary_photo_uid")]
        public string Primary_photo_uid { get; set; }
        [XmlElement(ElementName = "weather_temperature")]
        public string Weather_temperature { get; set; }
        [XmlElement(ElementName = "weather_icon")]
        public string Weather_icon { get; set; }
        [XmlElement(ElementName = "weather_description")]
        public string Weather_description { get; set; }
        [XmlElement(ElementName = "mood")]
        public string Mood { get; set; }
        [XmlElement(ElementName = "entry_uid")]
        public string Entry_uid { get; set; }
        [XmlElement(ElementName = "type")]
        public string Type { get; set; }
        [XmlElement(ElementName = "filename")]
        public string Filename { get; set; }
        [XmlElement(ElementName = "position")]
        public string Position { get; set; }

        /// <summary>
        /// Converts the millisecond stamp to the device's local time. For example, Date 0 becomes
        /// midnight on 1970-01-01 UTC, shifted by the local offset.
        /// </summary>
        public DateTime DateTime => DateTimeOffset.FromUnixTimeMilliseconds(Date).ToLocalTime().DateTime;
    }

    [XmlRoot(ElementName = "table"), Preserve(AllMembers = true)]
    public class DiaroTable
    {
        /// <summary>
        /// Rows appear as repeated r elements directly under table, with no wrapper element around
        /// the list.
        /// </summary>
        [XmlElement(ElementName = "r")]
        public System.Collections.Generic.List<DiaroEntry> R { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
    }

    [XmlRoot(ElementName = "data"), Preserve(AllMembers = true)]
    public class Diaro
    {
        [XmlElement(ElementName = "table")]
        public System.Collections.Generic.List<DiaroTable> Table { get; set; }
        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; }
    }
    [Preserve(AllMembers = true)]
    public class Journey
    {
        public string text { get; set; }
        public string type { get; set; }
        public long date_journal { get; set; }
        public double lat { get; set; }
        public double lon { get; set; }
        /// <summary>
        /// The bounds are strict, so a latitude of exactly 90 or a longitude of exactly 180 counts
        /// as having no location. Default coordinates of 0,0 do count as a location.
        /// </summary>
        public bool HasLocation => lat < 90 && lon < 180 && lat > -90 && lon > -180;
        public double sentiment { get; set; }
        public string[] photos { get; set; }
        public string[] tags { get; set; }
        public DateTime DateTime => DateTimeOffset.FromUnixTimeMilliseconds(date_journal).ToLocalTime().DateTime;
    }
    [Preserve(AllMembers = true)]
    public class Memorize
    {
        public System.Collections.Generic.List<MemorizeAudio> audio { get; set; }
        public string categoryName { get; set; }
        public long createdDate { get; set; }
        /// <summary>
        /// Nullable, so a record without coordinates stays null instead of looking like 0,0.
        /// </summary>
        public double? latitude { get; set; }
        public double? longitude { get; set; }
        public string moodName { get; set; }
        public System.Collections.Generic.List<string> photos { get; set; }
        public System.Collections.Generic.List<string> tags { get; set; }
        public string text { get; set; }
        public string title { get; set; }

        /// <summary>
        /// The DateTime taken from the offset has Unspecified kind, which ToLocalTime treats as
        /// UTC. The result therefore matches the conversion in the other classes despite the
        /// different call order.
        /// </summary>
        public DateTime Date => DateTimeOffset.FromUnixTimeMilliseconds(createdDate).DateTime.ToLocalTime();
    }
    [Preserve(AllMembers = true)]
    public class MemorizeAudio
    {
        public string extension { get; set; }
        public string md5 { get; set; }
    }
}
