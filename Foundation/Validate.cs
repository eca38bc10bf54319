/*
 * Argument checks that pass the caller's parameter name into the exception they throw.
 */
using System;

namespace Fensanix.Foundation
{
    /// <summary>
    /// Argument checks that throw the matching ArgumentException with the given name.
    /// </summary>
    public static class Validate
    {
        public static void IsNotNull(object value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
        }

        /// <summary>
        /// A Guid can't be null, so only Guid.Empty is rejected, with a plain ArgumentException.
        /// </summary>
        public static void IsNotEmpty(Guid value, string name)
        {
            if (value == Guid.Empty)
                throw new ArgumentException("The value must not be an empty Guid.", name);
        }

        public static void IsNotNullOrEmpty(string value, string name)
        {
            // Null is checked first, so it throws ArgumentNullException and Length is never read
            // on null; "" throws ArgumentException.
            IsNotNull(value, name);
            if (value.Length == 0)
                throw new ArgumentException("The value must not be empty.", name);
        }
    }
}
