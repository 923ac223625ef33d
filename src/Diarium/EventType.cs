namespace Diarium
{
    /// <summary>
    /// Fifteen event sources numbered 0 to 14 in declaration order, so reordering members changes
    /// any stored numbers.
    /// </summary>
    public enum EventType
    {
        Weather,
        StepCount,
        Calendar,
        Twitter,
        Facebook,
        Untappd,
        WorkingHours,
        Strava,
        ToDo,
        Fitbit,
        GoogleFit,
        GitHub,
        DaysOfTheYear,
        Sun,
        Moon,
    }
}
