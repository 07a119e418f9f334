using System;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates;
using Xunit;

namespace Security.Tests.Start
{
    /// <summary>
    /// The console's custom data "&lt;feature display name&gt;,&lt;Create|Edit&gt;" as the wizard reads it.
    /// </summary>
    public class CustomDataTests
    {
        [Theory]
        [InlineData("Sure Start", FeatureType.SureStart)]
        [InlineData("Device Guard", FeatureType.DeviceGuard)]
        [InlineData("Power Management", FeatureType.PowerManagement)]
        [InlineData("Client Security", FeatureType.ClientSecurity)]
        [InlineData("Device Access Manager", FeatureType.DAM)]
        [InlineData("Trusted Platform Module", FeatureType.TPMFW)]
        [InlineData("Work Wise", FeatureType.WorkWise)]
        [InlineData("BIOS Configuration", FeatureType.BCU)]
        [InlineData("BIOS Password", FeatureType.BiosPassword)]
        [InlineData("Sure View", FeatureType.SureView)]
        [InlineData("Velocity", FeatureType.Velocity)]
        [InlineData("Conferencing Keyboard", FeatureType.ConferencingKeyboard)]
        [InlineData("Audio", FeatureType.Audio)]
        [InlineData("Security Provisioning", FeatureType.P21_PROVISIONING)]
        [InlineData("IXVEVO Sure Run", FeatureType.HPSureRun)]
        [InlineData("IXVEVO Sure Recover", FeatureType.HPSureRecover)]
        [InlineData("PhoneWise", FeatureType.PhoneWise)]
        [InlineData("Sure Click", FeatureType.SureClick)]
        [InlineData("Sure Shield", FeatureType.SureShield)]
        public void DisplayNameGivesItsFeature(string displayName, FeatureType featureType)
        {
            Assert.Equal(featureType, SCCMCustomDataHelper.GetFeatureType(displayName + ",Create"));
        }

        [Fact]
        public void ActionIsCreateOrEditInAnyCase()
        {
            Assert.Equal(PluginActionType.CREATE, SCCMCustomDataHelper.GetActionType("BIOS Password,Create"));
            Assert.Equal(PluginActionType.EDIT, SCCMCustomDataHelper.GetActionType("Sure Start, edit"));
        }

        [Fact]
        public void UnknownFeatureIsUnknown()
        {
            Assert.Equal(FeatureType.Unknown, SCCMCustomDataHelper.GetFeatureType("Sure Sense,Create"));
            Assert.Equal(FeatureType.Unknown, SCCMCustomDataHelper.GetFeatureType("bios password,Create"));
        }

        // No data or data of another shape throws, so the wizard turns to its constructor's data.
        [Theory]
        [InlineData("BIOS Password")]
        [InlineData("BIOS Password,Create,Edit")]
        [InlineData("BIOS Password;Create")]
        public void MalformedDataThrows(string customData)
        {
            Assert.Throws<FormatException>(() => SCCMCustomDataHelper.GetFeatureType(customData));
            Assert.Throws<FormatException>(() => SCCMCustomDataHelper.GetActionType(customData));
        }

        [Fact]
        public void UnknownActionAndNoDataThrow()
        {
            Assert.Throws<FormatException>(() => SCCMCustomDataHelper.GetActionType("BIOS Password,Delete"));
            Assert.Throws<FormatException>(() => SCCMCustomDataHelper.GetActionType("BIOS Password,1"));
            Assert.Throws<ArgumentNullException>(() => SCCMCustomDataHelper.GetFeatureType(null));
        }
    }
}
