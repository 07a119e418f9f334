/*
 * Tests BIOS password creation, storage and retrieval through MIKCore. Before each test the
 * utility's folder is written to HKLM under PathsKey, and after the test the value is removed. A
 * password stored site-wide is returned for the site and for each custom collection, but not for
 * the built-in All Systems. A password stored for one collection stays with that collection only.
 */
using System;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.Win32;
using Xunit;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// BIOS passwords through MIKCore: the password utility (its stand-in, built next to the tests)
    /// is found through the registry value BcuBinaryPath; the encoded password goes to the site
    /// control file or to a collection.
    /// </summary>
    public class BiosPasswordTests : IDisposable
    {
        private const string PathsKey = @"SOFTWARE\IXVEVO\MIK\Paths";

        public BiosPasswordTests()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PathsKey))
            {
                // BaseDirectory is the folder the tests run from, where the utility is built.
                key.SetValue("BcuBinaryPath", AppDomain.CurrentDomain.BaseDirectory);
            }
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PathsKey, true))
            {
                // The null-conditional covers a missing key, and false stops DeleteValue from
                // throwing when the value is already gone. This lets the last test call Dispose
                // itself and have it run again afterwards.
                key?.DeleteValue("BcuBinaryPath", false);
            }
        }

        [Fact]
        public void PasswordStoredForSiteAndEveryCustomCollectionIsRetrieved()
        {
            var connection = SdkServer.Connect();
            SdkServer.AddCollection(connection, "Finance");
            MIKCore core = SdkServer.Core(connection);

            string created = null;
            // The quote and space are passed through unchanged, and the encoded result must decode
            // as non-empty base64.
            Assert.Equal(MIKResult.SUCCESS, core.CreateBiosPassword("Pa\"ss 1", ref created));
            Assert.NotEmpty(Convert.FromBase64String(created));
            // true stores the password for the site. Both retrievals below return the same string
            // CreateBiosPassword produced, so the same input always encodes the same way.
            Assert.Equal(MIKResult.SUCCESS, core.CreateAndStoreBiosPassword("Pa\"ss 1", true));

            string site = null, finance = null, builtIn = null;
            Assert.Equal(MIKResult.SUCCESS, core.RetrieveBiosPassword(ref site));
            Assert.Equal(created, site);
            Assert.Equal(MIKResult.SUCCESS, core.RetrieveBiosPassword(ref finance, "Finance"));
            Assert.Equal(created, finance);
            // The built-in All Systems collection does not get the site password and reports
            // BIOS_PASSWORD_NOT_YET_SET.
            Assert.Equal(MIKResult.BIOS_PASSWORD_NOT_YET_SET, core.RetrieveBiosPassword(ref builtIn, "All Systems"));
        }

        [Fact]
        public void PasswordStoredForOneCollectionStaysWithIt()
        {
            var connection = SdkServer.Connect();
            SdkServer.AddCollection(connection, "Finance");
            SdkServer.AddCollection(connection, "Sales");
            MIKCore core = SdkServer.Core(connection);

            Assert.Equal(MIKResult.SUCCESS, core.CreateAndStoreBiosPassword("secret", "Sales"));

            string created = null, sales = null, finance = null;
            core.CreateBiosPassword("secret", ref created);
            Assert.Equal(MIKResult.SUCCESS, core.RetrieveBiosPassword(ref sales, "Sales"));
            Assert.Equal(created, sales);
            Assert.Equal(MIKResult.BIOS_PASSWORD_NOT_YET_SET, core.RetrieveBiosPassword(ref finance, "Finance"));
            // No site-wide GlobalBiosPassword property was written by a collection-only store.
            Assert.Null(SdkServer.SiteProperty(connection, "GlobalBiosPassword"));
        }

        [Fact]
        public void EmptyPasswordUnknownCollectionAndMissingUtilityAreRefused()
        {
            var connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);

            string unchanged = "before";
            // An empty password still returns SUCCESS but leaves the ref value as it was.
            Assert.Equal(MIKResult.SUCCESS, core.CreateBiosPassword("", ref unchanged));
            Assert.Equal("before", unchanged);
            Assert.Equal(MIKResult.INVALID_COLLECTION_POOL, core.CreateAndStoreBiosPassword("secret", "No such collection"));
            string none = null;
            Assert.Equal(MIKResult.INVALID_COLLECTION_POOL, core.RetrieveBiosPassword(ref none, "No such collection"));

            // Removing BcuBinaryPath mid-test means the utility cannot be found, and any
            // non-success code passes.
            Dispose();
            Assert.NotEqual(MIKResult.SUCCESS, core.CreateBiosPassword("secret", ref none));
        }
    }
}
