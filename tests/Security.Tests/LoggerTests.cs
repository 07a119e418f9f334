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
            string text = File.ReadAllText(path);
            Assert.Contains("INFO logger test info line", text);
            Assert.Contains("ERROR logger test error line", text);
        }
    }
}
