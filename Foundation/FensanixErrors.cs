using System.Globalization;
using Fensanix.Foundation.Diagnostics;

namespace Fensanix.Foundation
{
    /// <summary>
    /// The shared error factory: fills the message's placeholders, logs the error and returns it.
    /// </summary>
    public static class FensanixErrors
    {
        public static FensanixError CreateError(ILog log, int code, string format, params object[] args)
        {
            Validate.IsNotNull(log, "log");
            FensanixError error = new FensanixError(code, string.Format(CultureInfo.InvariantCulture, format, args));
            log.ErrorFormat("Error {0}: {1}", error.Code, error.Message);
            return error;
        }
    }
}
