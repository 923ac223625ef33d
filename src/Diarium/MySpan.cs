namespace Diarium
{
    /// <summary>
    /// Marks the spans that the editor's formatting buttons add (SpanDefinitions.cs), so they can be
    /// told apart from spans that come from elsewhere.
    /// </summary>
    public interface MySpan
    {
    }
}
