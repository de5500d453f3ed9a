/*
 * Exception type with a message and an optional inner exception; it adds nothing beyond the two
 * base constructors.
 */
using System;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class ModelConstructorException : Exception
    {
        public ModelConstructorException(string message) : base(message)
        {
        }

        public ModelConstructorException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
