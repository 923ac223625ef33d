/*
 * A RecyclerView whose height is capped at MAX_HEIGHT density-independent pixels. It is registered
 * under a Java name so that layouts can reference it.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace MeltaRo
{
   [Register("meltaro.MaxHeightRecyclerView")]
   public class MaxHeightRecyclerView : RecyclerView
   {
      public int MAX_HEIGHT { get; set; } = (int)(8 * 28.5);

      public MaxHeightRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs) { }

      protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
      {
         // Replaces the incoming height spec with an AT_MOST cap: the default 228 dp becomes 684
         // px at density 3.
         heightMeasureSpec = MeasureSpec.MakeMeasureSpec((int)(MAX_HEIGHT * Resources.DisplayMetrics.Density), MeasureSpecMode.AtMost);
         base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
      }
   }
}
