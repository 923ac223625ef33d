namespace Diarium
{
    /// <summary>
    /// Two attachment compression levels; an unset value defaults to Standard.
    /// </summary>
    public enum AttachmentCompression
    {
        Standard,
        Low,
    }
}
