using System;

namespace Diarium
{
    /// <summary>
    /// Callback contract that receives the DateTime of a clicked day.
    /// </summary>
    public interface IOnDayClickListener
    {
        void OnDayClick(DateTime dateTime);
    }
}
