/*
 * An ArrayAdapter whose filter never narrows the list, so a view using its Filter, such as an
 * autocomplete dropdown, always gets every item whatever text was typed.
 */
using Android.Content;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace MeltaRo
{
   public class NoFilterArrayAdapter<T>: ArrayAdapter<T>
   {
      class NoFilter : Filter
      {
         IList<T> items;

         public NoFilter(IList<T> items)
         {
            this.items = items;
         }

         protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint)
         {
            // Reports the full item list with its count, whatever the constraint is.
            return new FilterResults
            {
               Values = items as Java.Lang.Object,
               Count = items.Count
            };
         }

         /// <summary>
         /// Left empty, so the adapter's data is never replaced and the full list stays shown.
         /// </summary>
         protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results)
         {
         }
      }

      Filter filter;
      public override Filter Filter => filter;

      public NoFilterArrayAdapter(Context context, int textViewResourceId, IList<T> items) : base(context, textViewResourceId, items)
      {
         filter = new NoFilter(items);
      }

      public NoFilterArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> items) : base(context, resource, textViewResourceId, items)
      {
         filter = new NoFilter(items);
      }
   }
}
