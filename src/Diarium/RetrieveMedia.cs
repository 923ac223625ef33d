namespace Diarium
{
    /// <summary>
    /// Three media retrieval choices: None, All or FirstPic; None is the default.
    /// </summary>
    public enum RetrieveMedia
    {
        None,
        All,
        FirstPic
    }
}
