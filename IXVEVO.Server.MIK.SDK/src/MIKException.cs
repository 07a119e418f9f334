/*
 * Holds event data with a message and its count, plus an exception hierarchy for SDK errors in
 * which two subclasses give a fixed default message from their parameterless constructors.
 */
namespace IXVEVO.Server.MIK.SDK
{
    using System;

    public class MsgEventArgs : EventArgs
    {
        public int messageCount { get; set; }
        public string message { get; set; }

        /// <summary>
        /// Leaves messageCount at 0 and message null until the caller sets them.
        /// </summary>
        public MsgEventArgs() { }
    }

    /// <summary>
    /// Represents errors that occur during MIK SDK execution.
    /// </summary>
    public class MIKException : Exception
    {
        public MIKException() { }
        public MIKException(string message) : base(message) { }
        public MIKException(string message, Exception inner) : base(message, inner) { }
    }

    public class MIKInSufficientPrivilegesException : MIKException
    {
        /// <summary>
        /// Used only by the parameterless constructor; the two-argument constructor passes its own
        /// message instead.
        /// </summary>
        private static string msg = "The current security roles are not sufficient to perform the requested operation";

        public MIKInSufficientPrivilegesException() : base(msg) { }

        /// <summary>
        /// The inner exception must be an MIKException, not just any Exception.
        /// </summary>
        public MIKInSufficientPrivilegesException(string message, MIKException inner) : base(message, inner) { }
    }

    public class MIKCertificateFetchException : MIKException
    {
        private static string msg = "Unable to retrieve certificate";

        public MIKCertificateFetchException() : base(msg) { }

        public MIKCertificateFetchException(string message, MIKException inner) : base(message, inner) { ;}
    }
}
