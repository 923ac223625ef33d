/*
 * Row model for a date-based list, plus the base view holder for its rows. A ListItemModel is
 * either a bare date with a type or an Event row wrapping a diary entry. Each ListHolder records
 * its row type and must implement BindView for a model.
 */
using System;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MeltaRo;

namespace Diarium
{
    public class ListItemModel
    {
        public ListItemType Type { get; set; }
        public DateTime Date { get; }
        public DiaryEntry Entry { get; }

        public ListItemModel(DateTime date, ListItemType type)
        {
            Type = type;
            Date = date;
        }

        /// <summary>
        /// The entry's DiaryEntryId is used as the row's date, and Type is set to Event.
        /// </summary>
        public ListItemModel(DiaryEntry entry) : this(entry.DiaryEntryId, ListItemType.Event)
        {
            Entry = entry;
        }
    }

    public abstract class ListHolder : RecyclerView.ViewHolder
    {
        public ListItemType Type { get; set; }

        public ListHolder(View itemView, ListItemType type) : base(itemView)
        {
            Type = type;
        }

        public abstract void BindView(ListItemModel item);
    }
}
