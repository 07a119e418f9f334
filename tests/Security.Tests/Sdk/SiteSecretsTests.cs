/*
 * Tests that MIKCore writes site secrets into the site control file of a freshly connected server
 * and reads them back, checking each result through SdkServer.SiteProperty. Each test opens its
 * own connection and uses its own copy of the certificate file, which the constructor writes and
 * Dispose deletes, so tests share no server state or file. Store calls take that file path and a
 * SecureString built by Password. A stored certificate is rebuilt from the base64 certificate
 * bytes in its property's Value1.
 */
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using IXVEVO.Server.MIK.SDKCore;
using Xunit;

namespace Security.Tests.Sdk
{
    /// <summary>
    /// Site secrets through MIKCore: certificates, the IA policy version and the P21 keys live as
    /// embedded properties of the site control file on the server.
    /// </summary>
    public class SiteSecretsTests : IDisposable
    {
        // A 1024-bit RSA certificate "CN=Site Signing" with its key, password "Secret1" (3DES/SHA1, which Mono reads).
        internal const string Pfx = "MIIGBQIBAzCCBc8GCSqGSIb3DQEHAaCCBcAEggW8MIIFuDCCArcGCSqGSIb3DQEHBqCCAqgwggKkAgEAMIICnQYJKoZIhvcNAQcBMBwGCiqGSIb3DQEMAQMwDgQICF93Bj7B06oCAggAgIICcElSjhDLhtzEy3rC1KG22ZBkF9RwRgUVkncuz6i9MVFRaQDoXURspN3xkLpMQNGY9agEEki7kBcKBT7lfxT1dU9McpWvEDZXjRbxEVjWSFmxlu3uZLKAFTvI0v0MGp81plXzDHiPbBDB9YYM1EcCrjp0bHYJv0znPte7gBvLyKj6ythlRFQhwtyA2Wl+mrXfaoM8yyE+R4CV//DkQlR6DEOAvcgsyoB810sE18yhudx3DWxaBnW7ZkJ1d2Iy4pyu8mK5fQ6hWnTn0iVZfMEr7uG80WNrWjfJNKdTRNdjR7CULLOgprhFyInclEi9P11IxhTs+tN8Ck7FM/mljmGAbxAMSuj10Ci585FsqyFSt9GvD8U44BA2cTPFpmwOU0MEPEYLnVt2/qpCeF/hkHJcuO/43VBFSSXLrP08n8z1RP2X+OgQGPPFKNs3Wl3ElbrFFmOSgcTkGZuchaD6d97ZRIxZDi+5qxzj41k3SmlL+v4ZyK1GetY3gDXqtAcmpM9gc67bte10CvleQ82IWtS84ys85QF1RgcukEO1SRIykDnIq6G7IUFmsB0XBnZADshrqX6Q3lRQFkTvYCtX2TWNb5Dx7yImDf5LYN/q7NcGTKBPiD7D7g9oOXIn9YTNrUExcjSdl0PgN/87B1c4b9MQzISz+fW63CFmDL7eQHywmF25m0bK7f47pDFFCZJ6vnjfcLPtG4gjRIOGMn2cOGd3OzQ632gnqZuFPyc4xPlzsN6GxhWctEuFv2P48gr599vzwXvHHgodJrv4TmErm6j27C9gNSHqXWcztxw7tA3t2dXpPK5h+td5xIKRl6RW/b4sZDCCAvkGCSqGSIb3DQEHAaCCAuoEggLmMIIC4jCCAt4GCyqGSIb3DQEMCgECoIICpjCCAqIwHAYKKoZIhvcNAQwBAzAOBAjwz7SGm1rCJwICCAAEggKAl0le3iGyrz9W5YCl/+jnglynmqZL1SZogywqvjf/9MpDp4X3aVZTDV9axFG/nI/Eb0OlOOfxfnQdj6bSgbxy9R62MIOJ9d3mKk4A63hw9l1T9PFn6s451Vz/qjqO6YSDbClxJMYEJeiibkXcugX6/8Vu04BANfi0xVWlG+2qlzDlhNnd9bE3McJRhr7tAwz/rOziCWtF8YmcQioPxMF3BQsYuWkQ2YeeHp5uGnnzt9STIQGNZ0LI/3y8mGbfBY8xdbRdk8XR736WcP3TQqCwb30BTXJ9zqjLyL56m2ZeADxiRaxkKITmEadFwzh1XInMZUBVk7layrT4iF6Xe4jrNi/AJyaONhvmS3y/xVVqRmxU7xRA7csGdm8ZzdYRe+8x89632pU0+WzKaGFmLm/Ww1BNrrxmUdimOIO34ySepLp9avGe0JXh3qfIFfNXb6Avr/NZ0fmyR70WECApu1QC1BA5rGJ3KC3rTVoyP69F29pffCa5jQj2WcUeAy1tphRXYt3gpy466IQorVu0WlNrPVgbY/DwgWasFgrX07+pel9hkiey7Zip/B+R7oow4CzcaKbHmvpGCpCGmpgO3rsSECrHaJMeU4H0uaWJkKlbSxPX2MWpZfbYk0w3qU6SaI6dQOiC8RQSSwwAvLxy47+gM9Ig187C1uhl55q0QOJxIKAXuyrwsUFQQsiUFleZxe/cx4FbEdFPiSNlC8idmJHxIbgXov1/slRC1wW6O5Q4F3HqBil22bUN+5cQiPrBpJGiiywsNP4Euevqr1KrP6uhbo+m5vzKo9qiWRZ9OPGmnRYihCTJaioWMVm8ehkVhFummdUQGqYhGf1URM7/I2vvmjElMCMGCSqGSIb3DQEJFTEWBBSm9szhmF2WJp25fxEX6llTW4HxXzAtMCEwCQYFKw4DAhoFAAQUa3U8zueaVCwfM/IhX65ujM0FrSEECIqJ5F+RMb/I";
        /// <summary>
        /// The name is made once per instance, and xUnit builds a new instance for each test, so
        /// every test writes and deletes a file of its own.
        /// </summary>
        private readonly string pfxPath = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N") + ".pfx");

        /// <summary>
        /// Decodes the PFX constant to bytes before any test runs; if the base64 were malformed,
        /// Convert would throw FormatException and every test in the class would fail here.
        /// </summary>
        public SiteSecretsTests()
        {
            File.WriteAllBytes(pfxPath, Convert.FromBase64String(Pfx));
        }

        /// <summary>
        /// File.Delete does not throw when the file is already gone, so cleanup holds even if a
        /// test removed or never used the file.
        /// </summary>
        public void Dispose()
        {
            File.Delete(pfxPath);
        }

        /// <summary>
        /// SecureString has no string constructor, so the password is appended one character at a
        /// time; empty text gives an empty SecureString.
        /// </summary>
        internal static SecureString Password(string text)
        {
            SecureString password = new SecureString();
            foreach (char c in text)
            {
                password.AppendChar(c);
            }
            return password;
        }

        /// <summary>
        /// SiteProperty returns null when the property is absent, so indexing it would throw; call
        /// this only after a store has succeeded.
        /// </summary>
        private static X509Certificate2 StoredCertificate(Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine.WqlConnectionManager connection, string propertyName)
        {
            return new X509Certificate2(Convert.FromBase64String(SdkServer.SiteProperty(connection, propertyName)["Value1"].StringValue));
        }

        [Fact]
        public void IACertificateIsStoredWithItsKeyAndRetrieved()
        {
            var connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);

            // Fails before any store, showing that a new server starts with no IA certificate.
            Assert.Equal(MIKResult.FAILED, core.RetrieveIACertificate());
            Assert.Equal(MIKResult.SUCCESS, core.StoreIACertificate(pfxPath, Password("Secret1")));
            Assert.Equal(MIKResult.SUCCESS, core.RetrieveIACertificate());
            X509Certificate2 stored = StoredCertificate(connection, "IACertificate");
            Assert.Equal("CN=Site Signing", stored.Subject);
            // HasPrivateKey shows that the key was stored with the certificate, not only its
            // public part.
            Assert.True(stored.HasPrivateKey);
        }

        [Fact]
        public void IAPolicyVersionIsStoredUpdatedAndRead()
        {
            var connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);

            // Worked example: storing "7" and then updating gives "8". RetrieveNextIAPolicyVersion
            // then reports "9" without writing it, which the check on the raw property confirms.
            Assert.Equal(MIKResult.SUCCESS, core.StoreIAPolicyVersion("7"));
            Assert.Equal(MIKResult.SUCCESS, core.UpdateIAPolicyVersion());
            Assert.Equal(MIKResult.SUCCESS, core.RetrieveIAPolicyVersion(out string version));
            Assert.Equal("8", version);
            Assert.Equal(MIKResult.SUCCESS, core.RetrieveNextIAPolicyVersion(out string next));
            Assert.Equal("9", next);
            // Reads the property directly to show that asking for the next version left the stored
            // value at "8".
            Assert.Equal("8", SdkServer.SiteProperty(connection, "IAPolicyVersion")["Value1"].StringValue);
            // An empty value clears the property.
            Assert.Equal(MIKResult.SUCCESS, core.StoreIAPolicyVersion(""));
            // Null here means the property itself was removed, not only emptied.
            Assert.Null(SdkServer.SiteProperty(connection, "IAPolicyVersion"));
        }

        [Fact]
        public void P21KeysAreFoundOnceBothCertificatesAreStored()
        {
            var connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);

            // With no certificate stored, the key check fails.
            Assert.Equal(MIKResult.FAILED, core.CheckForP21Keys());
            Assert.Equal(MIKResult.SUCCESS, core.StoreP21Certificate(P21Certificate.KEY_ENFORCEMENT, pfxPath, Password("Secret1")));
            // The key enforcement certificate alone does not satisfy CheckForP21Keys; it needs
            // both.
            Assert.Equal(MIKResult.FAILED, core.CheckForP21Keys());
            // The key enforcement certificate alone is no signing key.
            Assert.Equal(MIKResult.FAILED, core.CheckForP21SigningKey());
            Assert.Equal(MIKResult.SUCCESS, core.StoreP21Certificate(P21Certificate.SIGN, pfxPath, Password("Secret1")));
            Assert.Equal(MIKResult.SUCCESS, core.CheckForP21SigningKey());
            Assert.Equal(MIKResult.SUCCESS, core.CheckForP21Keys());
            // Both stores used the same file, so the signing key's subject matches the one the
            // file holds.
            Assert.Equal("CN=Site Signing", StoredCertificate(connection, "P21SignKey").Subject);
        }

        /// <summary>
        /// Sums Value1 and Value2 of the counter property; for example, 3 and 4 give 7. As a sum,
        /// it rises when either counter rises. long.Parse throws if either value is missing or not
        /// numeric.
        /// </summary>
        private static long SavedCounters(Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine.WqlConnectionManager connection)
        {
            var counters = SdkServer.SiteProperty(connection, "MIKAntiReplayCounter");
            return long.Parse(counters["Value1"].StringValue) + long.Parse(counters["Value2"].StringValue);
        }

        [Fact]
        public void BeamCountersAreSavedAfterSigningAndGoOnFromThereAfterAReset()
        {
            var connection = SdkServer.Connect();
            // Records this server as the console's last connection, for MIKCore code that reads it
            // from the registry; the using block removes the key even when an assert fails.
            using (SdkServer.RecordConnection(connection))
            {
                MIKCore core = SdkServer.Core(connection);
                // Both P21 certificates are stored before signing; these results are not asserted.
                core.StoreP21Certificate(P21Certificate.SIGN, pfxPath, Password("Secret1"));
                core.StoreP21Certificate(P21Certificate.KEY_ENFORCEMENT, pfxPath, Password("Secret1"));
                core.CreateEmptyBaseline("Signed", out Microsoft.ConfigurationManagement.DesiredConfigurationManagement.BaselineConfigurationItem baseline);
                // Each policy is signed from an empty withPassword and one enforced, read-write
                // setting.
                var settings = new System.Collections.Generic.Dictionary<string, object> { { "withPassword", "" }, { "VirtualizationTechnology", new BCUData(true, PropertyAccessMode.RD_WR, "Enable") } };

                // Each policy starts from a reset key manager. The second comparison then shows
                // that counters continue from the saved values rather than restarting.
                core.ResetBeamManager();
                Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.BCU_POLICY, baseline, settings));
                core.SaveCounters();
                long first = SavedCounters(connection);
                // A positive sum shows that signing advanced the counters and SaveCounters wrote
                // them to the site.
                Assert.True(first > 0);

                core.ResetBeamManager();
                Assert.Equal(MIKResult.SUCCESS, core.ModifyPolicy(FeatureType.BCU_POLICY, baseline, settings));
                core.SaveCounters();
                Assert.True(SavedCounters(connection) > first);
            }
        }

        [Fact]
        public void WrongPfxPasswordStoresNothing()
        {
            var connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);

            // A wrong password fails both stores with the same result code.
            Assert.Equal(MIKResult.FAILED_TO_STORE_CERTIFICATE, core.StoreIACertificate(pfxPath, Password("wrong")));
            Assert.Equal(MIKResult.FAILED_TO_STORE_CERTIFICATE, core.StoreP21Certificate(P21Certificate.SIGN, pfxPath, Password("wrong")));
            // The failed stores leave no IA property and no usable signing key.
            Assert.Null(SdkServer.SiteProperty(connection, "IACertificate"));
            Assert.Equal(MIKResult.FAILED, core.CheckForP21SigningKey());
        }
    }
}
