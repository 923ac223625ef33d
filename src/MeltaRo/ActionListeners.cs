/*
 * Two small listeners bridged to Java: one pads a view's bottom by the on-screen keyboard height
 * and then re-lays out the app bar, the other forwards a view click to a stored action.
 */
using Android.Content;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using Google.Android.Material.AppBar;
using System;

namespace MeltaRo
{
   public class KeyboardPaddingListener : Java.Lang.Object, IOnApplyWindowInsetsListener
   {
      AppBarLayout appBarLayout;
      public KeyboardPaddingListener(AppBarLayout appBarLayout)
      {
         this.appBarLayout = appBarLayout;
      }

      public WindowInsetsCompat OnApplyWindowInsets(View v, WindowInsetsCompat insets)
      {
         v.SetPadding(0, 0, 0, insets.GetInsets(WindowInsetsCompat.Type.Ime()).Bottom);
         // The relayout is posted with a 50 ms delay instead of running inline, so it happens
         // after this insets pass. The insets are returned unchanged so that dispatch can
         // continue.
         appBarLayout.PostDelayed(() => { appBarLayout.RequestLayout(); }, 50);
         return insets;
      }
   }

   public class DefaultClickListener : Java.Lang.Object, View.IOnClickListener
   {
      private readonly Action callback;
      public DefaultClickListener(Action callback)
      {
         this.callback = callback;
      }

      public void OnClick(View v)
      {
         callback.Invoke();
      }
   }
}
