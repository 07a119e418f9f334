/*
 * Every level method formats its text and hands it to Write, which builds one timestamped line and
 * appends it to the log file under a lock. All callers share the single instance from GetInstance,
 * and the file is opened and closed again for each line, so no handle stays open between calls.
 */
using System;
using System.IO;

namespace IXVEVO.Server.MIK.Logger
{
    /// <summary>
    /// Hands out the one logger of the process. It appends a line with time, level and text to
    /// MIK.log in the "IXVEVO MIK" folder of the temp folder.
    /// </summary>
    public class LogService : ILogger
    {
        /// <summary>
        /// Created on the class's first use; the private constructor makes GetInstance the only way
        /// in.
        /// </summary>
        private static readonly LogService instance = new LogService();
        /// <summary>
        /// Serializes writers inside this process only; other processes rely on the file's share
        /// mode.
        /// </summary>
        private readonly object writeLock = new object();

        private readonly string logFilePath;

        private LogService()
        {
            logFilePath = Path.Combine(Path.GetTempPath(), "IXVEVO MIK", "MIK.log");
        }

        public static ILogger GetInstance()
        {
            return instance;
        }

        public void Error(object message, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            Write("ERROR", Convert.ToString(message), memberName, sourceFilePath, sourceLineNumber);
        }

        public void Error(string message, Exception exception, string memberName = "")
        {
            // With a member name this logs a location of " [Member :0]", since no file path or
            // line is passed.
            Write("ERROR", message + " " + exception, memberName, null, 0);
        }

        public void Info(object message, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            Write("INFO", Convert.ToString(message), memberName, sourceFilePath, sourceLineNumber);
        }

        public void Info(string message, Exception exception, string memberName = "", string sourceFilePath = "", int sourceLineNumber = 0)
        {
            Write("INFO", message + " " + exception, memberName, sourceFilePath, sourceLineNumber);
        }

        public void Debug(string message)
        {
            Write("DEBUG", message, null, null, 0);
        }

        public void Warn(Exception exception)
        {
            Write("WARN", Convert.ToString(exception), null, null, 0);
        }

        private void Write(string level, string message, string memberName, string sourceFilePath, int sourceLineNumber)
        {
            // Debug and Warn pass no member name, so their lines never carry a location. Example:
            // "Run", "C:\src\A.cs", 12 gives " [Run A.cs:12]".
            string where = string.IsNullOrEmpty(memberName) ? string.Empty
                : string.Format(" [{0} {1}:{2}]", memberName, Path.GetFileName(sourceFilePath ?? string.Empty), sourceLineNumber);
            string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}{4}", DateTime.Now, level, message, where, Environment.NewLine);
            lock (writeLock)
            {
                // This does nothing when the folder exists, and it recreates a folder deleted
                // while running.
                Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
                // Other processes (a second console, the tests) may append to the same file.
                using (var stream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
                using (var writer = new StreamWriter(stream))
                {
                    // Disposing the writer flushes the line before the lock is released.
                    writer.Write(line);
                }
            }
        }
    }
}
