namespace Diarium
{
    /// <summary>
    /// What the WebDAV dialog hands back: the server address and the login.
    /// </summary>
    public class WebDavCredentials
    {
        public string URL { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
