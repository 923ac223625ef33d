/*
 * Row of weekday names: seven centered labels in the theme's primary color, each an abbreviated
 * day name in the current culture, counted from the start of today's week.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Util;
using Android.Widget;
using static MeltaRo.Tools;
using Google.Android.Material.Color;

namespace Diarium
{
	[Android.Runtime.Register("zenvafen.diarium.WeekDayHeader")]
	public class WeekDayHeader : LinearLayout {
		public WeekDayHeader(Context context, IAttributeSet attrs) : base(context, attrs) {
			var col = new Android.Graphics.Color(MaterialColors.GetColor(context, Resource.Attribute.colorPrimary, 0));
			for (int i = 0; i < 7; i++) {
				TextView tv;
				AddView(tv = new TextView(Context) {
					LayoutParameters = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent) { Weight = 1 },
					Gravity = GravityFlags.Center,
					Text = Helper.StartOfWeek(DateTime.Today).AddDays(i).ToString("ddd", CurrentCulture)
				});
				tv.SetTextColor(col);
			}
		}
	}
}
