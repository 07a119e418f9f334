/*
 * An exception type with no members of its own, so callers can catch it apart from other
 * exceptions.
 */
using System;

namespace IXVEVO.Server.MIK.SDKCore
{
    public class MIKException : Exception
    {
        public MIKException()
        {

        }

        public MIKException(string message)
            : base(message)
        {

        }

        /// <summary>
        /// Passes the causing exception on, so it stays reachable as InnerException.
        /// </summary>
        public MIKException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
