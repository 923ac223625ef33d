namespace Diarium
{
    /// <summary>
    /// Contract for reacting when a list item moves from one position to another.
    /// </summary>
    public interface IItemTouchHelperAdapter
    {
        void OnItemMove(int fromPosition, int toPosition);
    }
}
