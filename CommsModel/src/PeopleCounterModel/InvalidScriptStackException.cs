/*
 * Exception type whose constructors are internal, so only code in this assembly can create it.
 */
using System;

namespace PeopleCounterModel
{
    class InvalidScriptStackException : Exception
    {
        internal InvalidScriptStackException(string message)
              : base(message) { }
        /// <summary>
        /// Keeps the causing exception available as InnerException.
        /// </summary>
        internal InvalidScriptStackException(string message, Exception innerException)
              : base(message, innerException) { }
    }
}
