/*
 * Exception type with a message and an optional inner exception; it defines only the two base
 * constructors.
 */
using System;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class InvokeVCSException : Exception
    {
        public InvokeVCSException(string message) : base(message)
        {
        }

        public InvokeVCSException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
