/*
 * Defines the library's exception type, which can carry a plain message, a message built from a
 * format string and arguments, or no message.
 */
using System;

namespace MfaPolicyCompilerLib
{
    public class MfaPolicyCompilerLibException : Exception
    {
        public MfaPolicyCompilerLibException(string message) 
            : base(message)
        {
        }

        /// <summary>
        /// string.Format runs before the base constructor, so a placeholder index beyond the
        /// supplied arguments throws FormatException instead of this exception.
        /// </summary>
        public MfaPolicyCompilerLibException(string format, params object[] args)
            : base(string.Format(format, args))
        { }

        public MfaPolicyCompilerLibException()
        {
        }
    }
}
