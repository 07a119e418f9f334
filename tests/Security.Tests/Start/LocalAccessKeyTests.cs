using System;
using System.IO;
using IXVEVO.Server.MIK.SDKCore.Helper;
using Xunit;

namespace Security.Tests.Start
{
    public class LocalAccessKeyTests
    {
        /// <summary>
        /// The Sure Admin page's "create and export key": a key pair for the key name and
        /// passphrase, written as a QR picture into the export folder.
        /// </summary>
        [Fact]
        public void ExportedKeyIsAQrPictureInTheExportFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "lak-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var keyConfig = new LocalAccessKeyConfig { KeyName = "Lab key", Type = "001" };
                LocalAccessKey accessKey = LocalAccessKey.GenerateKey(keyConfig, "pass phrase");

                Assert.Equal(256, accessKey.GetModulusByte().Length);
                string picture = accessKey.SaveQRFile(folder);
                Assert.Equal(Path.Combine(folder, "Lab key.jpeg"), picture);
                byte[] jpeg = File.ReadAllBytes(picture);
                Assert.Equal(new byte[] { 0xFF, 0xD8 }, new[] { jpeg[0], jpeg[1] });

                Assert.Throws<DirectoryNotFoundException>(() => accessKey.SaveQRFile(Path.Combine(folder, "missing")));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
