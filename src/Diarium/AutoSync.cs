namespace Diarium
{
    /// <summary>
    /// Three automatic sync settings; an unset value defaults to Disabled.
    /// </summary>
    public enum AutoSync
    {
        Disabled,
        Enabled,
        OnlyInNonMeteredConnection,
    }
}
