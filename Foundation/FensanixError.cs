namespace Fensanix.Foundation
{
    /// <summary>
    /// An error with its fixed code and its filled-in message.
    /// </summary>
    public class FensanixError
    {
        private readonly int m_code;
        private readonly string m_message;

        public FensanixError(int code, string message)
        {
            m_code = code;
            m_message = message;
        }

        public int Code
        {
            get { return m_code; }
        }

        public string Message
        {
            get { return m_message; }
        }
    }
}
