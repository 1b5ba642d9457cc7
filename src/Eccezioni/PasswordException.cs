/*
 * A serializable exception that adds no data of its own and passes any message and inner exception
 * unchanged to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ZenbeRo.Eccezioni
{
    [Serializable]
    class PasswordException : Exception
    {
        public PasswordException()
        {
        }

        public PasswordException(string message) : base(message)
        {
        }

        public PasswordException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization rebuilds the exception through this constructor.
        /// </summary>
        protected PasswordException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
