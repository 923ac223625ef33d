namespace Diarium
{
    /// <summary>
    /// Nine media kinds with explicit numbers 0 to 8; an unset value is Image.
    /// </summary>
    public enum MediaType
    {
        Image = 0,
        Audio = 1,
        Drawing = 2,
        File = 3,
        Video = 4,
        Instagram = 5,
        CameraRoll = 6,
        Strava = 7,
        Untappd = 8
    }
}
