using System;
using System.Runtime.Serialization;

namespace CommonLib.Exceptions
{
    /// <summary>
    /// A license could not be created, read, imported or validated.
    /// </summary>
    [Serializable()]
    public class LicenseException : Exception
    {
        public LicenseException(string message)
            : base(message)
        {
        }

        public LicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected LicenseException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
