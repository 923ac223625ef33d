/*
 * Holds one member, an array of VisualCrossingDay records.
 */
namespace Diarium
{
    [SQLite.PreserveAttribute(AllMembers = true)]
    public class VisualCrossingData
    {
        public VisualCrossingDay[] days { get; set; }
    }
}
