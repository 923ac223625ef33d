/*
 * Draws thin dividers between timeline rows in a RecyclerView. GetItemOffsets reserves a divider's
 * thickness below every item. OnDraw paints into that space, inset by 56 dp on both sides, for
 * each pair of neighbouring children where neither is a MonthHolder, so month headers get no line
 * above or below.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MeltaRo;
using System;

namespace Diarium
{
    public class TimelineItemDecoration : RecyclerView.ItemDecoration
    {
        private int insetStart, insetEnd;
        private int dividerThickness = Tools.DpToPxRounded(1);
        private ShapeDrawable dividerDrawable = new ShapeDrawable();

        /// <summary>
        /// Reused on every draw, so no Rect is allocated per child.
        /// </summary>
        private Rect tempRect = new Rect();

        public TimelineItemDecoration(Context context)
        {
            insetStart = insetEnd = Tools.DpToPxRounded(56);
            dividerDrawable.SetTint((int)Tools.SurfaceColorWithElevation(context, 20));
        }

        public override void OnDraw(Canvas canvas, RecyclerView parent, RecyclerView.State state)
        {
            var leftMargin = insetStart;
            var rightMargin = parent.Width - insetEnd;

            var childCount = parent.ChildCount;
            for (int i = 0; i < childCount; i++)
            {
                var child = parent.GetChildAt(i);

                // GetChildAt returns null past the last child, so the last visible row gets no
                // divider.
                if (!(parent.GetChildViewHolder(child) is MonthHolder) &&
                        parent.GetChildAt(i + 1) is View next &&
                        !(parent.GetChildViewHolder(next) is MonthHolder))
                {
                    parent.GetDecoratedBoundsWithMargins(child, tempRect);
                    // Adding TranslationY keeps the line attached to its row while the row
                    // animates.
                    var bottom = tempRect.Bottom + (int)Math.Round(child.TranslationY);
                    var top = bottom - dividerDrawable.IntrinsicHeight - dividerThickness;

                    dividerDrawable.SetBounds(leftMargin, top, rightMargin, bottom);
                    dividerDrawable.Draw(canvas);
                }
            }
        }

        public override void GetItemOffsets(Rect outRect, View view, RecyclerView parent, RecyclerView.State state)
        {
            outRect.Bottom = dividerThickness;
        }
    }
}
