namespace Diarium
{
    /// <summary>
    /// Five sync outcomes; an unset value defaults to NewDatabase, not Failed.
    /// </summary>
    public enum SyncResult
    {
        NewDatabase,
        NoNewDatabase,
        NoSyncNeeded,
        Failed,
        SyncInProgress
    }
}
