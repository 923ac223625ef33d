namespace Diarium
{
    /// <summary>
    /// Marks a calendar list item as a day or a header.
    /// </summary>
    public enum CalendarItemType
    {
        Day,
        Header,
    }
}
