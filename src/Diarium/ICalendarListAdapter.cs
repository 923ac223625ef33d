namespace Diarium
{
    /// <summary>
    /// List adapter contract for loading later or earlier events, with a LoadingThreshold.
    /// </summary>
    public interface ICalendarListAdapter
    {
        void LoadMoreEvents();

        void LoadBefore();

        int LoadingThreshold { get; }
    }
}
