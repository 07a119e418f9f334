/*
 * Checks rules in the Sure Start, Sure Click and Sure Shield wizard code without building WPF
 * pages. Wizards come from FormatterServices.GetUninitializedObject, so their fields hold only
 * default values and no constructor runs. Each test calls one method or indexer and checks what it
 * returns.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using IXVEVO.Server.MIK.SDKCore;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using IXVEVO.Server.MIK.UIWizardTemplate.SureClick;
using IXVEVO.Server.MIK.UIWizardTemplate.SureShield;
using IXVEVO.Server.MIK.UIWizardTemplate.SureStart;
using WPFUserControls.Helper;
using Xunit;

namespace Security.Tests.Wizards
{
    /// <summary>
    /// Rules the feature wizards' non-WPF code holds. Wizard objects are taken without running
    /// their constructors, which build WPF pages.
    /// </summary>
    public class FeatureWizardRuleTests
    {
        // The Events and Recovery page loads the stored security event policy text into an
        // EventPolicy and stores that value's description again.
        [Theory]
        [InlineData("Log Event Only", EventPolicy.LogEventOnly)]
        [InlineData("LogEventAndPowerOffSystem", EventPolicy.LogEventAndPowerOffSystem)]
        [InlineData("Shut down", EventPolicy.LogEventOnly)]
        public void SureStartSecurityEventPolicyIsReadFromItsStoredText(string stored, EventPolicy expected)
        {
            // The stored text may be a description ("Log Event Only") or a member name. The third
            // case expects "Shut down" to read as LogEventOnly.
            var policy = (EventPolicy)EnumUtils.GetEnumValue(typeof(EventPolicy), stored, typeof(EventPolicy));
            Assert.Equal(expected, policy);
            // A round trip: the description written back for a policy must read again as the same
            // policy.
            Assert.Equal(policy, EnumUtils.GetEnumValue(typeof(EventPolicy), policy.GetDescriptionString(), typeof(EventPolicy)));
        }

        /// <summary>
        /// Setting IDs map to the titles of the summary pages that open them, and "11" gets an
        /// empty title.
        /// </summary>
        [Theory]
        [InlineData("1", "BIOS Security Settings")]
        [InlineData("6", "Events and Recovery Settings")]
        [InlineData("10", "Audit log")]
        [InlineData("11", "")]
        public void SureStartSummaryEditOpensThePageOfTheSetting(string settingID, string title)
        {
            // The wizard is used through ISummaryViewEditHandler, which is the interface the
            // summary view calls.
            var wizard = (ISummaryViewEditHandler)FormatterServices.GetUninitializedObject(typeof(SureStartUI3));
            Assert.Equal(title, wizard.GetTabPageTitleFromSettingID(settingID));
        }

        // Sure Click's unsaved-change test: trusted sites compare as sets of non-empty entries.
        [Theory]
        [InlineData("a,b,", "b,a", true)]
        [InlineData("a,a", "a", false)]
        public void SureClickTrustedSitesCompareInAnyOrder(string sites, string otherSites, bool equal)
        {
            var wizard = (SureClick)FormatterServices.GetUninitializedObject(typeof(SureClick));
            var settings = new Dictionary<string, object> { { "IsActivated", "True" }, { "TrustedSites", sites } };
            var other = new Dictionary<string, object> { { "IsActivated", "True" }, { "TrustedSites", otherSites } };
            // "a,b," equals "b,a", so the trailing empty entry and the order are both ignored.
            // "a,a" differs from "a", so a repeated entry still counts.
            Assert.Equal(equal, wizard.DictionaryComparer(settings, other));
        }

        [Fact]
        public void SureClickComparisonFailsOnAnotherValueOrAMissingKey()
        {
            // The method group is taken as a DictionaryCompareHandler, the delegate form the
            // comparison is passed around in.
            DictionaryCompareHandler compare = ((SureClick)FormatterServices.GetUninitializedObject(typeof(SureClick))).DictionaryComparer;
            var settings = new Dictionary<string, object> { { "IsActivated", "True" }, { "IsEnabled", "True" } };
            Assert.False(compare(settings, new Dictionary<string, object> { { "IsActivated", "False" }, { "IsEnabled", "True" } }));
            // Here the other dictionary lacks "IsEnabled", and the comparison must fail rather
            // than throw.
            Assert.False(compare(settings, new Dictionary<string, object> { { "IsActivated", "True" } }));
        }

        [Fact]
        public void SureShieldExclusionThatIsNoStoredListReadsAsEmptyAndAListIsKept()
        {
            var manager = new SureShieldInformationManager(FeatureType.FeatureType_SureShield_Core, new Dictionary<string, object>());
            var paths = new List<string> { @"C:\Tools" };
            // The manager is built for SureShield_Core but is filled under the SureShield key,
            // which the indexer then reads.
            manager.SetDictionary(new Dictionary<string, object> { { "add_path_exclusion", paths }, { "add_process_exclusion", "tool.exe" } }, FeatureType.SureShield);
            // Assert.Same shows that a stored List<string> is kept by reference and not copied.
            Assert.Same(paths, manager[FeatureType.SureShield]["add_path_exclusion"]);
            // "tool.exe" is a string, not a list, so it reads back as an empty List<string>.
            Assert.Empty((List<string>)manager[FeatureType.SureShield]["add_process_exclusion"]);
        }
    }
}
