namespace Diarium
{
    /// <summary>
    /// Eight text formatting kinds; None is zero and is the default.
    /// </summary>
    public enum TextFormat
    {
        None,
        Bold,
        Italic,
        Strikethrough,
        Underline,
        Link,
        UnorderedList,
        OrderedList,
    }
}
