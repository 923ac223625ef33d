/*
 * Turns a Material date picker's confirm result into DateTime values. A range picker yields a Pair
 * of start and end milliseconds, and a single-date picker yields one millisecond value. Both are
 * offset from Tools.UnixEpoch.
 */
using AndroidX.Core.Util;
using Google.Android.Material.DatePicker;
using System;

namespace MeltaRo
{
   public class DatePickerResultListener : Java.Lang.Object, IMaterialPickerOnPositiveButtonClickListener
   {
      Action<DateTime, DateTime> callback;

      public DatePickerResultListener(Action<DateTime, DateTime> callback)
      {
         this.callback = callback;
      }

      public void OnPositiveButtonClick(Java.Lang.Object p0)
      {
         if (p0 is Pair pair)
         {
            // Both range ends are converted the same way, and their Kind is forced to Unspecified.
            callback.Invoke(DateTime.SpecifyKind(Tools.UnixEpoch.AddMilliseconds((long)pair.First), DateTimeKind.Unspecified), DateTime.SpecifyKind(Tools.UnixEpoch.AddMilliseconds((long)pair.Second), DateTimeKind.Unspecified));
         }
         else
         {
            // For a single date, the end value passed to the callback is default(DateTime).
            callback.Invoke(DateTime.SpecifyKind(Tools.UnixEpoch.AddMilliseconds((long)p0), DateTimeKind.Unspecified), default);
         }
      }
   }
}
