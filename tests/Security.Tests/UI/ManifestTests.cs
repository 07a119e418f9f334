/*
 * Checks manifest parsing and write-back. A fixed XML string is loaded into a ManifestObject with
 * XMLHelper.LoadObjectFromXML, and the tests check the tree of groups, watched items and options
 * it yields. Edits are checked by serializing the object with ToString and loading that text
 * again, so a change counts only if it survives the round trip. The last test covers XML that does
 * not parse and a manifest with no info element.
 */
using System;
using System.Linq;
using System.Xml;
using IXVEVO.Server.MIK.UI.Templates.Interfaces;
using Xunit;

namespace Security.Tests.UI
{
    /// <summary>
    /// Reading and editing an application manifest through XMLHelper, ManifestObject and DynamicXml.
    /// </summary>
    public class ManifestTests
    {
        /// <summary>
        /// Browsers (g1) holds a nested Plugins group (g2) and the Browser item with two options. A
        /// loose watchedItem outside watchedItems carries an unparsable guid and watchStatus. Rule
        /// "3" appears twice under repetitionRule.
        /// </summary>
        private const string Manifest =
            "<manifest>" +
            "<info><update updateFrequencyInHours='24'/><operationMode selected='low'/>" +
            "<repetitionRule selected='3'><rule name='3'/><rule name='5'/><rule name='3'/></repetitionRule></info>" +
            "<watchedItems>" +
            "<group name='Browsers' groupId='g1'>" +
            "<group name='Plugins' groupId='g2'><watchedItem guid='11111111-1111-1111-1111-111111111111' description='Reader' watchStatus='1'/></group>" +
            "<watchedItem guid='22222222-2222-2222-2222-222222222222' description='Browser' watchStatus='2' installCheck='1'>" +
            "<optionGroup><option groupName='Mode' optionName='Strict' description='Strict mode' selected='1'/>" +
            "<option groupName='Mode' optionName='Open' description='Open mode'/></optionGroup></watchedItem>" +
            "</group></watchedItems>" +
            "<watchedItem guid='not-a-guid' description='Loose' watchStatus='x'/>" +
            "</manifest>";

        [Fact]
        public void GroupsNestAndComeBeforeLooseWatchedItems()
        {
            ManifestObject manifest = XMLHelper.LoadObjectFromXML(Manifest);

            // The group is the first top-level item. Inside it, the nested group sits at index 0
            // and the Browser item at index 1, in document order.
            Group browsers = Assert.IsType<Group>(manifest.Items[0]);
            Assert.Equal("g1", browsers.GroupId);
            Group plugins = Assert.IsType<Group>(browsers.Items[0]);
            Assert.Equal("Reader", Assert.IsType<WatchedItem>(plugins.Items.Single()).Name);
            WatchedItem browser = Assert.IsType<WatchedItem>(browsers.Items[1]);
            Assert.Equal(2, browser.WatchStatus);
            Assert.Equal(1, browser.InstallCheck);

            WatchedItem loose = Assert.IsType<WatchedItem>(manifest.Items[1]);
            // "not-a-guid" and watchStatus "x" are read as Guid.Empty and 0 rather than throwing.
            Assert.Equal(Guid.Empty, loose.Id);
            Assert.Equal(0, loose.WatchStatus);
        }

        [Fact]
        public void OptionsAreReadAndSelectionAndWatchStatusAreWrittenBack()
        {
            ManifestObject manifest = XMLHelper.LoadObjectFromXML(Manifest);
            WatchedItem browser = (WatchedItem)((Group)manifest.Items[0]).Items[1];
            // The second option has no selected attribute, and it reads as 0.
            OptionItem[] options = browser.Items.Cast<OptionItem>().ToArray();
            Assert.Equal(new[] { "Strict", "Open" }, options.Select(o => o.OptionName));
            Assert.Equal(new[] { 1, 0 }, options.Select(o => o.Selected));

            // Group and option names match regardless of case: "mode"/"open" selects the Open
            // option. Passing null for Strict clears it, giving selections {0, 1} after the
            // reload.
            manifest.UpdateOptionSelectedStatus("mode", "open", true);
            manifest.UpdateOptionSelectedStatus("Mode", "Strict", null);
            // The watched item is found by its Id, the guid parsed from the manifest.
            manifest.UpdatedItemWatchStatus(browser.Id, 0);
            WatchedItem reread = (WatchedItem)((Group)XMLHelper.LoadObjectFromXML(manifest.ToString()).Items[0]).Items[1];
            Assert.Equal(new[] { 0, 1 }, reread.Items.Cast<OptionItem>().Select(o => o.Selected));
            Assert.Equal(0, reread.WatchStatus);
        }

        [Fact]
        public void InfoSettingsFollowTheirValues()
        {
            ManifestObject manifest = XMLHelper.LoadObjectFromXML(Manifest);
            // updateFrequencyInHours '24' reads as automatic update on, and operationMode 'low' as
            // isolation off.
            Assert.True(manifest.EnableAutomaticUpdate);
            Assert.False(manifest.EnableNetworkIsolation);
            // The duplicate rule "3" is listed once, so three rules give two threshold values.
            Assert.Equal(new[] { "3", "5" }, manifest.GetThresholdValues());

            manifest.EnableAutomaticUpdate = false;
            manifest.EnableNetworkIsolation = true;
            // "5" is one of the values GetThresholdValues listed, and the reload shows it as the
            // selected rule.
            manifest.SelectedThresholdValue = "5";
            ManifestObject reread = XMLHelper.LoadObjectFromXML(manifest.ToString());
            Assert.False(reread.EnableAutomaticUpdate);
            Assert.True(reread.EnableNetworkIsolation);
            Assert.Equal("5", reread.SelectedThresholdValue);
        }

        [Fact]
        public void MalformedOrIncompleteManifestsAreRefused()
        {
            // The unclosed document fails in the XML parser. ThrowsAny also accepts an exception
            // type derived from XmlException.
            Assert.ThrowsAny<XmlException>(() => XMLHelper.LoadObjectFromXML("<manifest><watchedItems>"));
            ManifestObject noInfo = XMLHelper.LoadObjectFromXML("<manifest><watchedItems/></manifest>");
            // With no info element, the setting reads as off instead of throwing.
            Assert.False(noInfo.EnableAutomaticUpdate);
        }
    }
}
