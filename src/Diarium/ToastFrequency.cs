namespace Diarium
{
    /// <summary>
    /// Three toast frequency choices; an unset value defaults to Never.
    /// </summary>
    public enum ToastFrequency
    {
        Never,
        OnceADate,
        UntilEntered
    }
}
