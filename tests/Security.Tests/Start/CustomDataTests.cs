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
        [Fact]
        public void DisplayNameGivesItsFeature()
        {
            Assert.Equal(FeatureType.BiosPassword, SCCMCustomDataHelper.GetFeatureType("BIOS Password,Create"));
        }

        [Fact]
        public void ActionIsCreateOrEditInAnyCase()
        {
            Assert.Equal(PluginActionType.EDIT, SCCMCustomDataHelper.GetActionType("Sure Start, edit"));
        }

        [Fact]
        public void UnknownFeatureIsUnknown()
        {
            Assert.Equal(FeatureType.Unknown, SCCMCustomDataHelper.GetFeatureType("Sure Sense,Create"));
        }

        // No data or data of another shape throws, so the wizard turns to its constructor's data.
        [Fact]
        public void MalformedDataThrows()
        {
            Assert.Throws<FormatException>(() => SCCMCustomDataHelper.GetFeatureType("BIOS Password,Create,Edit"));
            Assert.Throws<FormatException>(() => SCCMCustomDataHelper.GetActionType("BIOS Password;Create"));
        }

        [Fact]
        public void UnknownActionAndNoDataThrow()
        {
            Assert.Throws<FormatException>(() => SCCMCustomDataHelper.GetActionType("BIOS Password,Delete"));
            Assert.Throws<ArgumentNullException>(() => SCCMCustomDataHelper.GetFeatureType(null));
        }
    }
}
