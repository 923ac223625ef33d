namespace Diarium
{
    /// <summary>
    /// Four diary tag kinds; an unset value defaults to the plain Tag.
    /// </summary>
    public enum DiaryTagType
    {
        Tag,
        Person,
        TrackNumber,
        TrackText
    }
}
