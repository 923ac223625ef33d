/*
 * A device calendar that counts as selected unless its ID is in the hidden-calendars setting.
 */
using System;
using System.Linq;

namespace Diarium
{
    public class SystemCalendar
    {
        public string Name { get; set; }
        public bool IsSelected => !Settings.HiddenCalendars.Contains(ID);
        public Android.Graphics.Color Color { get; set; }
        public string ID { get; set; }
    }
}
