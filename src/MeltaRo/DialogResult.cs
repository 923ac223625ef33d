namespace MeltaRo
{
    /// <summary>
    /// Four dialog outcomes; an unset value defaults to Positive, the first member.
    /// </summary>
    public enum DialogResult
    {
        Positive,
        Negative,
        Neutral,
        Canceled
    }
}
