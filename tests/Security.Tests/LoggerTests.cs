using System.IO;
using IXVEVO.Server.MIK.Logger;
using Xunit;

namespace Security.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void EachCallAppendsALineWithLevelAndText()
        {
            ILogger log = LogService.GetInstance();
            string path = ((LogService)log).LogFilePath;
            log.Info("logger test info line");
            log.Error("logger test error line");
            // Read with the same sharing the logger writes with, so tests logging at the same time are not refused.
            string text;
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
            {
                text = reader.ReadToEnd();
            }
            Assert.Contains("INFO logger test info line", text);
            Assert.Contains("ERROR logger test error line", text);
        }
    }
}
