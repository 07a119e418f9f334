using System;
using System.Runtime.CompilerServices;

namespace IXVEVO.Server.MIK.Logger
{
    /// <summary>
    /// The log every part of MIK writes to. The caller-info arguments are filled by the compiler
    /// where the caller leaves them out; some callers pass them by hand.
    /// </summary>
    public interface ILogger
    {
        void Error(object message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        void Error(string message, Exception exception, [CallerMemberName] string memberName = "");

        void Info(object message, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        void Info(string message, Exception exception, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0);

        void Debug(string message);

        void Warn(Exception exception);
    }
}
