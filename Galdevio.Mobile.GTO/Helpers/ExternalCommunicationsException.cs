/*
 * Raised when a request to a third-party system can't be built for lack of sign-in or set-up, or
 * wraps a failed sign-in.
 */
using System;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class ExternalCommunicationsException : Exception
    {
        public ExternalCommunicationsException(string message) : base(message)
        {
        }

        public ExternalCommunicationsException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
