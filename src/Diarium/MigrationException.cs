/*
 * Exception type carrying only a message, handed to the base Exception constructor.
 */
using System;

namespace Diarium
{
    public class MigrationException : Exception
    {
        public MigrationException(string message) : base(message)
        {
        }
    }
}
