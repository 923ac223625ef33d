namespace Diarium
{
    /// <summary>
    /// Four sync states with explicit numbers; an unset value is Synced.
    /// </summary>
    public enum SyncStatus
    {
        Synced = 0,
        DownloadPending = 1,
        UploadPending = 2,
        Unknown = 3
    }
}
