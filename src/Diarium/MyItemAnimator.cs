/*
 * Item animator that reuses the same view holder for every update.
 */
using AndroidX.RecyclerView.Widget;

namespace Diarium
{
	public class MyItemAnimator : DefaultItemAnimator
	{
		public override bool CanReuseUpdatedViewHolder(RecyclerView.ViewHolder viewHolder)
		{
			return true;
		}
	}
}
