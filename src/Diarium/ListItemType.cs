namespace Diarium
{
    /// <summary>
    /// Three list item kinds: Day, Month and Event; Day is the default.
    /// </summary>
    public enum ListItemType
    {
        Day,
        Month,
        Event
    }
}
