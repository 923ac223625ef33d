/*
 * A Material card view that is always square, taking its height from the width it is given.
 */
using Android.Content;
using Android.Util;
using Google.Android.Material.Card;

namespace Diarium
{
	[Android.Runtime.Register("zenvafen.diarium.AttachmentSquare")]
	public class AttachmentSquare : MaterialCardView
	{
		public AttachmentSquare(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
			// Passing the width spec as both specs makes the measured height follow the width, so
			// the parent's height spec is ignored.
			base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
		}
	}
}
