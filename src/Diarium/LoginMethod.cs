namespace Diarium
{
    /// <summary>
    /// Four login methods; an unset value defaults to None, with no login.
    /// </summary>
    public enum LoginMethod
    {
        None,
        Password,
        Pin,
        Biometric
    }
}
