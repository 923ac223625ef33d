using System;

namespace MeltaRo
{
    /// <summary>
    /// Thrown when the user leaves a sign-in without completing it.
    /// </summary>
    public class SyncUserCancelException : Exception
    {
        public SyncUserCancelException() : base("The sign-in was cancelled by the user.")
        {
        }
    }
}
