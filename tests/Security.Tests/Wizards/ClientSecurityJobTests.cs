/*
 * Runs CSMInformationManager's save, edit and read-back for the Client Security wizard over a
 * recorded SDK connection. xUnit builds a new instance per test, so the constructor's setup runs
 * each time: it writes the PFX, connects, stores signing keys, creates the baseline "Lab", selects
 * it and initialises IntelAuthenticateHelper. Dispose undoes that setup in reverse. Wizard builds
 * the five dictionaries the pages would have filled, keyed by FeatureType. One test stores the
 * site's IA certificate first and checks the signed IA blob and the other parts. The other test
 * stores no certificate and checks that only the AC part fails while the rest are saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.ClientSecurity;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.SystemsManagementServer.DesiredConfigurationManagement.Expressions;
using Security.Tests.Sdk;
using WPFUserControls.Helper;
using Xunit;

namespace Security.Tests.Wizards
{
    /// <summary>
    /// The Client Security wizard's save and edit through CSMInformationManager: its five parts go
    /// into the selected baseline on the stand-in server, the Intel Authenticate policy compiled
    /// and signed with the site's IA certificate.
    /// </summary>
    public class ClientSecurityJobTests : IDisposable
    {
        /// <summary>
        /// A GUID-based name per instance, so no two instances write the same PFX file; Dispose
        /// deletes it.
        /// </summary>
        private readonly string pfxPath = Path.Combine(Path.GetTempPath(), "ia-" + Guid.NewGuid().ToString("N") + ".pfx");
        /// <summary>
        /// The scope from SdkServer.RecordConnection; Dispose ends it after clearing the baseline
        /// selection.
        /// </summary>
        private readonly IDisposable site;
        private readonly MIKCore core;
        private readonly BaselineConfigurationItem baseline;

        /// <summary>A site with the P21 keys (Sure Run signs with them) and the baseline "Lab", selected.</summary>
        public ClientSecurityJobTests()
        {
            // StoreIACertificate takes a path, so the certificate bytes have to exist as a file
            // before the first test can store them.
            File.WriteAllBytes(pfxPath, Convert.FromBase64String(SiteSecretsTests.Pfx));
            var connection = SdkServer.Connect();
            site = SdkServer.RecordConnection(connection);
            core = SdkServer.Core(connection);
            // The signing keys go in before anything is saved; the first test's SureStart item is
            // rewritten during the wizard's save, which the version check there shows.
            PolicyJobTests.StoreSigningKeys(core);
            core.CreateEmptyBaseline("Lab", out BaselineConfigurationItem lab);
            baseline = lab;
            // The plugins read the baseline through this static selection, so it must be set
            // before any SavePolicy and cleared in Dispose, or it would carry over into other
            // tests.
            BaselineHelper.SelectedBaselineConfigurationItem = baseline;
            // Init runs before any IA certificate is stored, which is why the second test's
            // RetrieveIACertificate finds none.
            IntelAuthenticateHelper.Init(core);
        }

        public void Dispose()
        {
            // Cleared first, reversing the constructor's order.
            BaselineHelper.SelectedBaselineConfigurationItem = null;
            site.Dispose();
            File.Delete(pfxPath);
        }

        /// <summary>
        /// The wizard's dictionaries after its pages wrote: Intel Authenticate on with the Intel PIN
        /// alone for logon, session and VPN (ClientSecurityUI3's IA string), Sure Run enabled with the
        /// shipped manifest, Sure Recover downloading its image on Mondays and Wednesdays.
        /// </summary>
        private static Dictionary<FeatureType, Dictionary<string, object>> Wizard()
        {
            List<CredentialTuple> intelPin = CredentialConverter2.ConvertStringToCredentialList("8192", true);
            // Every value is text except IA, the XML policy built from intelPin with a PIN minimum
            // length of 6, which matches PinMinLength; the edit test later raises PinMinLength to
            // "8".
            var policy = new Dictionary<string, object>
            {
                { "MFAWindowsLogonEnabled", "True" }, { "MFAOneStepLogonEnabled", "True" }, { "MFAPreBootLogonEnabled", "False" },
                { "PasswordManagerDisabled", "False" }, { "SpareKeyEnabled", "True" }, { "PasswordBypassGroups", "S-1-0-0" },
                { "PasswordBypassMaxAttempts", "5" }, { "LogonPolicyAdmin", "8192" }, { "LogonPolicyUser", "8192" }, { "UseLogonPolicy", "True" },
                { "RuntimePolicyAdmin", "8192" }, { "RuntimePolicyUser", "8192" }, { "UseLogonPolicyInVPN", "True" }, { "VPNPolicyAdmin", "8192" },
                { "VPNPolicyUser", "8192" }, { "ForceFingerPrintEnrolled", "1" }, { "FingerprintsMinFingers", "2" }, { "FingerprintsMaxFingers", "7" },
                { "FingerprintsFalseAcceptRate", "10000" }, { "SmartcardLockUponRemoval", "True" }, { "PinMinLength", "6" }, { "PinMaxLength", "10" },
                { "IA", IntelAuthenticate.GetIAPolicyString(intelPin, intelPin, intelPin, 6) }
            };
            // Device access: each of the five device classes gets "1" for admins and "0" for
            // users; the edit later flips BluetoothAccessUser to "1".
            var dam = new Dictionary<string, object>();
            foreach (string device in new[] { "Biometric", "Bluetooth", "ImagingDevices", "Network", "Ports" })
            {
                dam.Add(device + "AccessAdmin", "1");
                dam.Add(device + "AccessUser", "0");
            }
            // The two media classes store JITAccess values as their integer text, with a duration
            // of "15" for each role.
            foreach (string media in new[] { "RemovableStorage", "CdDvd" })
            {
                dam.Add(media + "AccessAdmin", ((int)JITAccess.JustInTime).ToString());
                dam.Add(media + "AccessUser", ((int)JITAccess.ReadOnly).ToString());
                dam.Add(media + "JitaDurationAdmin", "15");
                dam.Add(media + "JitaDurationUser", "15");
            }
            // The manifest is HEPManifest.xml from the test binaries' directory, loaded and turned
            // back into text; the edit test compares this exact string with the one read back.
            var hep = new Dictionary<string, object>
            {
                { "HEPEnabled", "Enabled" },
                { "Manifest", XMLHelper.LoadObjectFromFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HEPManifest.xml")).ToString() }
            };
            // Several values stay typed enums rather than text, as the page leaves them;
            // ImageDownloadDays is the value later found in the stored PXE script.
            var recovery = new Dictionary<string, object>
            {
                { "PlatformRecovery", "Enable" }, { "SecureErase", "Enable" }, { "SchedulePlatformRecovery", "Disable" }, { "DayOfTheWeek", PRDayOfTheWeek.Any },
                { "Hour", "9" }, { "Minute", "15" }, { "RecoveryEnvironmentLocation", PRRecoveryEnvironmentLocation.HDD }, { "RecoveryImageLocation", PRRecoveryImageLocation.HP_ONLINE },
                { "CustomRecoveryLocation", "http://www.vendor.example" }, { "CustomKeyForRecoveryPath", "" }, { "Username", "" }, { "Password", "" },
                { "PlatformDriver", "Disable" }, { "RecoveryAgentImageLocation", PRAgentRecoveryImageLocation.HP_ONLINE }, { "CustomAgentRecoveryLocation", "http://www.vendor.example" },
                { "CustomAgentKeyForRecoveryPath", "" }, { "AgentUsername", "" }, { "AgentPassword", "" },
                { "ScheduleImageDownload", "Enable" }, { "ImageDownloadDays", "Monday,Wednesday" }, { "ImageDownloadTime", "09:00" }
            };
            // Empty key paths with the PermanentProvision command.
            var p21 = new Dictionary<string, object> { { "SigningKeyPath", "" }, { "KEKeyCertificatePath", "" }, { "P21CommandType", P21Commands.PermanentProvision } };
            // The keys are the wizard's slots, not the baseline items they end up in: the checks
            // below find the policy slot's IA in the AC item and the recovery slot's download
            // schedule in the PXE item.
            return new Dictionary<FeatureType, Dictionary<string, object>>
            {
                { FeatureType.Policy, policy }, { FeatureType.SpareKey, dam }, { FeatureType.WinLogon, hep }, { FeatureType.WinRuntime, recovery }, { FeatureType.CredManBaseline, p21 }
            };
        }

        [Fact]
        public void ClientSecurityPolicySignsItsMfaPolicyAndSavesItsPartsThenIsEditedAndReadBack()
        {
            // Storing the PFX with its password is what lets the AC part be signed; the second
            // test skips this step and sees AC fail.
            Assert.Equal(MIKResult.SUCCESS, core.StoreIACertificate(pfxPath, SiteSecretsTests.Password("Secret1")));
            // A Sure Start policy of the baseline signs its settings with the P21 keys, so it follows the provisioning.
            Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.BiosPassword, baseline, new Dictionary<string, object> { { "CurrentPassword", new BCUData(true, PropertyAccessMode.RD_WR, "Firm1") } }));
            // Created before the wizard's save, with its version recorded, so the check after the
            // save can show that the save rewrote it.
            Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.SureStart, baseline, new Dictionary<string, object> { { "LockBIOSVersion", "Enable" } }));
            int sureStartVersion = core.GetSpecificConfigurationItemFromBaseline(FeatureType.SureStart, baseline).configurationItem.Version;
            var map = Wizard();
            // The manager is built from the same map that is then passed to SavePolicy.
            var manager = new CSMInformationManager(map);

            // edit=false creates the items; failed collects the plugin names of parts that did not
            // save.
            Assert.True(manager.SavePolicy(core, baseline, map, out List<string> failed, false));
            Assert.Empty(failed);
            // A strictly higher version means the save rewrote the SureStart item.
            Assert.True(core.GetSpecificConfigurationItemFromBaseline(FeatureType.SureStart, baseline).configurationItem.Version > sureStartVersion);

            // The IA setting's compliance value is the signed policy: the compiled policy, then its
            // signature by the site's IA certificate.
            ConfigurationItemInfo ac = core.GetSpecificConfigurationItemFromBaseline(FeatureType.AC, baseline);
            // The IA rule's second operand is a constant whose value is the base64 signed blob.
            string blob = ((ConstantValue)ac.configurationItem.Rules.Single(r => r.Name == "IA").SecondOperand).Value;
            byte[] signed = Convert.FromBase64String(blob);
            var certificate = new X509Certificate2(Convert.FromBase64String(SiteSecretsTests.Pfx), "Secret1");
            // The last 128 bytes are the signature, the size an RSA signature has for a 1024-bit
            // key. For example, a 1000-byte blob splits into 872 payload bytes and 128 signature
            // bytes.
            byte[] payload = signed.Take(signed.Length - 128).ToArray();
            // Skip(payload.Length) takes exactly the trailing 128 bytes, and they are verified
            // with SHA-256 over the payload using the certificate's public key.
            Assert.True(((RSACryptoServiceProvider)certificate.PublicKey.Key).VerifyData(payload, "SHA256", signed.Skip(payload.Length).ToArray()));
            // The compiled policy decodes as UTF-8 text containing factor declarations and the PIN
            // minimum length.
            string text = Encoding.UTF8.GetString(payload);
            Assert.Contains("PtdFactor_Decl", text);
            Assert.Contains("pinMinLength", text);
            // Device access, Sure Run, Sure Recover (with its download schedule) and provisioning are in the baseline.
            Assert.Contains("Monday", SdkServer.StoredSetting(core, FeatureType.PXE, baseline, "ScheduleImageDownload").RemediationScript.Script);
            // Each remaining part must be present in the baseline; the part's name is the failure
            // message.
            foreach (FeatureType part in new[] { FeatureType.DAM, FeatureType.Attestation, FeatureType.PXE, FeatureType.BIOSPwd })
            {
                Assert.True(BaselineHelper.IsPolicyPresent(part, baseline, core), part.ToString());
            }

            // The edit changes one value in each of two dictionaries of the same map.
            map[FeatureType.Policy]["PinMinLength"] = "8";
            map[FeatureType.SpareKey]["BluetoothAccessUser"] = "1";
            // edit=true modifies the items the first save created.
            Assert.True(manager.SavePolicy(core, baseline, map, out failed, true));
            // The reader starts from fresh Wizard() defaults, so a value that differs from them
            // can only come from the server; for example, PinMinLength defaults to "6" but reads
            // back as "8".
            var reader = new CSMInformationManager(Wizard());
            Assert.True(reader.RetrievePolicy(core, baseline, out failed));
            Assert.Equal("8", reader[FeatureType.Policy]["PinMinLength"]);
            Assert.Equal("1", reader[FeatureType.SpareKey]["BluetoothAccessUser"]);
            // The manifest text survives the round trip unchanged.
            Assert.Equal(map[FeatureType.WinLogon]["Manifest"], reader[FeatureType.WinLogon]["Manifest"]);
            Assert.Equal("Monday,Wednesday", reader[FeatureType.WinRuntime]["ImageDownloadDays"]);
            // The flag is expected to be set once RetrievePolicy has read the device-access part
            // back.
            Assert.True(reader.DAMPolicyRetrieved);
        }

        [Fact]
        public void WithoutTheSiteIACertificateTheClientSecurityPartFailsAndTheOthersAreSaved()
        {
            // The wizard's Intel Authenticate page finds no certificate either.
            Assert.NotEqual(MIKResult.SUCCESS, IntelAuthenticateHelper.RetrieveIACertificate());
            // The same pages' dictionaries as the first test, but no IA certificate has been
            // stored.
            var map = Wizard();

            // SavePolicy returns false as soon as any part fails, yet the other parts are still
            // written.
            Assert.False(new CSMInformationManager(map).SavePolicy(core, baseline, map, out List<string> failed, false));
            // Exactly one entry: the AC plugin's name as MIKPlugin.GetPluginName gives it.
            Assert.Equal(new[] { MIKPlugin.GetPluginName(FeatureType.AC) }, failed);
            // The failed part leaves no AC item in the baseline at all.
            Assert.Null(core.GetSpecificConfigurationItemFromBaseline(FeatureType.AC, baseline));
            // Device access was saved despite the AC failure.
            Assert.True(BaselineHelper.IsPolicyPresent(FeatureType.DAM, baseline, core));
        }
    }
}
