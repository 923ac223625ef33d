using Android.Content;
using Android.Widget;
using System;
using System.Collections.Generic;

namespace MeltaRo
{
   public class NoFilterArrayAdapter<T>: ArrayAdapter<T>
   {
      class KNoFilter : Filter
      {
         IList<T> items;

         public KNoFilter(IList<T> items)
         {
            this.items = items;
         }

         protected override FilterResults PerformFiltering(Java.Lang.ICharSequence arg0)
         {
            return new FilterResults
            {
               Values = items as Java.Lang.Object,
               Count = items.Count
            };
         }

         protected override void PublishResults(Java.Lang.ICharSequence arg0, FilterResults arg1)
         {
         }
      }

      Filter filter;
      public override Filter Filter => filter;

      public NoFilterArrayAdapter(Context context, int textViewResourceId, IList<T> items) : base(context, textViewResourceId, items)
      {
         filter = new KNoFilter(items);
      }

      public NoFilterArrayAdapter(Context context, int resource, int textViewResourceId, IList<T> items) : base(context, resource, textViewResourceId, items)
      {
         filter = new KNoFilter(items);
      }
   }
}
