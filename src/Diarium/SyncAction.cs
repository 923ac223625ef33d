namespace Diarium
{
    /// <summary>
    /// Three sync directions; Download is zero, so it is the default.
    /// </summary>
    public enum SyncAction
    {
        Download,
        Upload,
        None
    }
}
