using System;

namespace Fensanix.Foundation
{
    /// <summary>
    /// Thrown with a FensanixError; its message is the error's.
    /// </summary>
    public class FensanixException : Exception
    {
        private readonly FensanixError m_error;

        public FensanixException(FensanixError error)
            : base(error.Message)
        {
            m_error = error;
        }

        public FensanixError Error
        {
            get { return m_error; }
        }
    }
}
