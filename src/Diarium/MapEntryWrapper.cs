/*
 * Wraps a diary entry as a map clustering item whose position is the entry's location, with no
 * title or snippet.
 */
using Android.Gms.Maps.Model;
using Android.Gms.Maps.Utils.Clustering;

namespace Diarium
{
    public class MapEntryWrapper : Java.Lang.Object, IClusterItem
    {
        public MapEntryWrapper(DiaryEntry entry)
        {
            Entry = entry;
        }

        public DiaryEntry Entry { get; }

        public LatLng Position => Entry.Location;

        public string Snippet => null;

        public string Title => null;
    }
}
