namespace Diarium
{
    /// <summary>
    /// Disabled is -1, so default(SyncMode) is OneDrive, not Disabled.
    /// </summary>
    public enum SyncMode
    {
        Disabled = -1,
        OneDrive,
        GoogleDrive,
        Dropbox,
        WebDAV,
        iCloud
    }
}
