// Stand-in for Google's FlexboxLayout (Google.Android.Flexbox): the layout manager that wraps a
// RecyclerView's items into rows; nothing is measured or laid out.
using Android.Content;

namespace Google.Android.Flexbox
{
    public class FlexboxLayoutManager : AndroidX.RecyclerView.Widget.RecyclerView.LayoutManager
    {
        public FlexboxLayoutManager(Context context) { }
    }
}
