/*
 * An exception type, visible only within its assembly, built from a message alone.
 */
using System;


namespace Errors
{
    internal class MessageException : Exception
    {
        public MessageException(string message)
            : base(message)
        { }
    }
}
