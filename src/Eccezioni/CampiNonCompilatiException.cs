using System;
using System.Runtime.Serialization;

namespace ZenbeRo.Eccezioni
{
    /// <summary>
    /// The attribute and the protected constructor below let instances be serialized, keeping the
    /// base class's message and inner exception.
    /// </summary>
    [Serializable]
    class CampiNonCompilatiException : Exception
    {
        /// <summary>
        /// With no message given, the base Exception supplies its own default text.
        /// </summary>
        public CampiNonCompilatiException()
        {
        }

        public CampiNonCompilatiException(string message) : base(message)
        {
        }

        public CampiNonCompilatiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The runtime calls this during deserialization, and the base class restores the stored
        /// state.
        /// </summary>
        protected CampiNonCompilatiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
