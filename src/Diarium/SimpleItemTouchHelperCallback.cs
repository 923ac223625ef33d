/*
 * Lets the user reorder a media list by long-press dragging left or right, with swiping turned
 * off. Items whose view type is in NonDraggableMediaTypes get no drag flags. While a card is being
 * dragged it is marked Dragged, and ClearView unmarks it. Each move is passed to the adapter as a
 * pair of binding-adapter positions.
 */
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.Card;
using System.Linq;

namespace Diarium
{
    public class SimpleItemTouchHelperCallback : ItemTouchHelper.Callback
    {
        private readonly IItemTouchHelperAdapter mAdapter;

        public static MediaType[] NonDraggableMediaTypes = new MediaType[] { MediaType.CameraRoll, MediaType.Instagram, MediaType.Strava, MediaType.Untappd };

        public SimpleItemTouchHelperCallback(IItemTouchHelperAdapter adapter)
        {
            mAdapter = adapter;
        }

        public override bool IsLongPressDragEnabled => true;

        public override bool IsItemViewSwipeEnabled => false;

        public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            // The view type is read as a MediaType, so the adapter's view types must be MediaType
            // values.
            var type = (MediaType)viewHolder.ItemViewType;
            // Horizontal drag only; the second argument, the swipe flags, is 0.
            return MakeMovementFlags(NonDraggableMediaTypes.Contains(type) ? 0 : ItemTouchHelper.Left | ItemTouchHelper.Right, 0);
        }

        public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
        {
            if (actionState == ItemTouchHelper.ActionStateDrag)
            {
                if (viewHolder is MediaListViewHolder holder)
                {
                    (holder.ItemView as MaterialCardView).Dragged = true;
                    // Runs the holder's long-click handling with no sender or arguments.
                    holder.ItemView_LongClick(null, null);
                }
            }
            base.OnSelectedChanged(viewHolder, actionState);
        }

        public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
        {
            base.ClearView(recyclerView, viewHolder);
            (((MediaListViewHolder)viewHolder).ItemView as MaterialCardView).Dragged = false;
        }

        public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
        {
            mAdapter.OnItemMove(viewHolder.BindingAdapterPosition, target.BindingAdapterPosition);
            // Returning true tells ItemTouchHelper the move was applied.
            return true;
        }

        /// <summary>
        /// Empty, since IsItemViewSwipeEnabled is false and swipe flags are zero.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction) { }
    }
}
