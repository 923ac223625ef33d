/*
 * Host contract for calendar date changes; SetDay's updateList defaults to true.
 */
using System;

namespace Diarium
{
    public interface ICalendarHost
    {
        void UpdateDate(DateTime date);

        void SetDay(DateTime date, bool updateList = true);
    }
}
