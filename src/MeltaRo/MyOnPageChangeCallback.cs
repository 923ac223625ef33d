/*
 * Adapts ViewPager2 page-change events to delegates. The selected position goes to the first
 * action, and scroll-state changes go to the optional second; a null action skips that event.
 */
using AndroidX.ViewPager2.Widget;
using System;

namespace MeltaRo
{
   public class MyOnPageChangeCallback : ViewPager2.OnPageChangeCallback
   {
      Action<int> PageScrollStateChanged;
      Action<int> PageSelected;
      public MyOnPageChangeCallback(Action<int> pageSelectedCallback, Action<int> pageScrollCallback = null)
      {
         PageSelected = pageSelectedCallback;
         PageScrollStateChanged = pageScrollCallback;
      }

      public override void OnPageSelected(int position)
      {
         PageSelected?.Invoke(position);
      }

      public override void OnPageScrollStateChanged(int state)
      {
         PageScrollStateChanged?.Invoke(state);
      }
   }
}
