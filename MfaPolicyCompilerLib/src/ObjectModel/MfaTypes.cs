using System;

namespace MfaPolicyCompilerLib.ObjectModel
{
    /// <summary>
    /// Makes typed values out of policy strings.
    /// </summary>
    public static class MfaTypes
    {
        /// <summary>
        /// A LEVEL3 value is one of three levels, 1 to 3. Text that is no number throws
        /// FormatException, a number past Int32 OverflowException, any other number
        /// MfaPolicyCompilerLibException.
        /// </summary>
        public static int TryMake(string level)
        {
            var value = Int32.Parse(level);
            if (value < 1 || value > 3)
                throw new MfaPolicyCompilerLibException("LEVEL3 value must be 1, 2 or 3 but is {0}", level);
            return value;
        }
    }
}
