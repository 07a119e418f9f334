/*
 * Runs the report jobs against the site connection and the Lab collection from ReportServer, which
 * is imported statically. Hardware criteria become WQL queries; GenerateHardwareInventoryReport
 * runs each one over the collection, and ListExpression joins the resulting device lists by And,
 * Or and brackets, as the hardware report's Generate does. Bulletin reports, CSV export, save and
 * load, and the compliance lists are checked through ReportUtils and BulletinReport. The
 * compliance test writes a baseline, its assignment to Lab and compliance history records to the
 * site before reading them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IXVEVO.Server.MIK.Report;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Xunit;
using static Security.Tests.Reports.ReportServer;

namespace Security.Tests.Reports
{
    /// <summary>
    /// The report jobs on the stand-in site as the report pages run them. HardwareInventoryReport
    /// holds a WPF type and does not load under Mono, so the hardware report runs through the
    /// calls its Generate makes: each criterion's WQL over the collection, joined by ListExpression.
    /// </summary>
    public class ReportJobTests
    {
        public ReportJobTests()
        {
            // xUnit builds a new instance for each test, so every test first checks that the site
            // connection exists.
            Assert.NotNull(Connection);
        }

        /// <summary>
        /// Manual and Scheduled test the same field with Contain and NotContain of the same text,
        /// so no device matches both.
        /// </summary>
        private static readonly Dictionary<string, HardwareInventoryConditionStatement> Criteria = new Dictionary<string, HardwareInventoryConditionStatement>
        {
            { "Notebook", Criterion("Computer System", "Model", HardwareInventoryCondition.Equal, "Notebook 14 G1") },
            { "Manual", Criterion("HPEC", "Sanitization_Invocation_Method", HardwareInventoryCondition.Contain, "man") },
            { "Scheduled", Criterion("HPEC", "Sanitization_Invocation_Method", HardwareInventoryCondition.NotContain, "man") },
        };

        /// <summary>
        /// A string criterion on one property, outside any bracket group and joined by And; the
        /// final flag is passed as false.
        /// </summary>
        private static HardwareInventoryConditionStatement Criterion(string className, string field, HardwareInventoryCondition condition, string text)
        {
            return new HardwareInventoryConditionStatement(ConditionSelectionGroup.None, LogicalOperator.And, className, new HardwareInventoryProperty(field, HardwareInventoryPropertyDataType.String), condition, text, false);
        }

        /// <summary>The devices of criteria joined as written, e.g. "( Notebook Or Scheduled ) And Manual".</summary>
        private static List<string> Devices(string expression)
        {
            // Words are split on single spaces, so the expression needs exactly one space between
            // words; any other word must be a key of Criteria, or the lookup throws
            // KeyNotFoundException.
            var list = new ListExpression<DeviceInformation>();
            foreach (string word in expression.Split(' '))
            {
                if (word == "(" || word == ")")
                {
                    list.Add(word == "(" ? ConditionSelectionGroup.Start : ConditionSelectionGroup.End);
                }
                else if (Enum.TryParse(word, out LogicalOperator logicalOperator))
                {
                    list.Add(logicalOperator);
                }
                else
                {
                    list.Add(ReportUtils.GenerateHardwareInventoryReport(Criteria[word].Query, Lab));
                }
            }
            // Ids sorts the joined devices' IDs, so results compare equal whatever order the join
            // produced.
            return Ids(list.Evaluate2());
        }

        private static List<string> Ids(List<DeviceInformation> devices)
        {
            return devices.Select(d => d.DeviceId).OrderBy(id => id).ToList();
        }

        [Fact]
        public void InitialiseReadsTheInventoryTableAndImportsTheReportMofsIntoTheSite()
        {
            // The inventory class name is the group name with the SMS_G_System_ prefix.
            Assert.Equal("SMS_G_System_HPEC", ReportUtils.GetHardareInventoryClassName("HPEC"));
            IResultObject report = Connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_InventoryReport WHERE Description = 'Hardware'").Single();
            // The Hardware inventory report lists its classes in exactly this order, with HPEC
            // sixth.
            Assert.Equal(new[] { "MICROSOFT|COMPUTER_SYSTEM|1.0", "MICROSOFT|OPERATING_SYSTEM|1.0", "MICROSOFT|PC_BIOS|1.0", "MICROSOFT|PROCESSOR|1.0", "MICROSOFT|PHYSICAL_MEMORY|1.0", "IXVEVO|HPEC|1.0", "MICROSOFT|BASEBOARD|1.0" }, report.GetArrayItems("ReportClasses").Select(c => c["SMSClassID"].StringValue));
        }

        [Fact]
        public void HardwareReportFindsTheDevicesOfItsCriteriaShowsTheirPropertiesAndMakesACollection()
        {
            HardwareInventoryConditionStatement manual = Criteria["Manual"];
            // Contain becomes a LIKE with % on both sides of the text.
            Assert.Equal("SELECT * FROM SMS_G_System_HPEC WHERE Sanitization_Invocation_Method LIKE '%man%'", manual.Query);

            // Assert.Single requires that only one device, device 1, matches Manual.
            DeviceInformation device = Assert.Single(ReportUtils.GenerateHardwareInventoryReport(manual.Query, Lab));
            Assert.Equal(("1", "PC-1", "Notebook 14 G1", "Eight-core CPU", "SN1", "Windows 11 Enterprise", "16384"),
                (device.DeviceId, device.DeviceName, device.Model, device.Processor, device.SerialNumber, device.OSName, device.PhysicalMemorySize));
            // One row for the device, with ten columns keyed by class and field, such as
            // HPEC.Host_Name.
            Dictionary<string, HardwareInventoryProperty> columns = Assert.Single(ReportUtils.GetAllHardwareInventoryPropertyValuesForClass(manual, device.DeviceId));
            Assert.Equal(10, columns.Count);
            Assert.Equal(("PC-1", "Manual"), (columns["HPEC.Host_Name"].Value, columns["HPEC.Sanitization_Invocation_Method"].Value));

            // A GUID makes the name unique, so repeated runs never meet a collection from an
            // earlier run.
            string name = "Sanitized " + Guid.NewGuid().ToString("N");
            Assert.True(ReportUtils.CreateCollection(new List<string> { device.DeviceId }, name));
            // A second collection with the same name is refused.
            Assert.False(ReportUtils.CreateCollection(new List<string> { device.DeviceId }, name));
            string collectionId = Connection.QueryProcessor.ExecuteQuery($"SELECT * FROM SMS_Collection WHERE Name = '{name}'").Single()["CollectionID"].StringValue;
            // The new collection's only member is device 1.
            Assert.Equal(new[] { "1" }, Connection.QueryProcessor.ExecuteQuery($"SELECT * FROM SMS_FullCollectionMembership WHERE CollectionID = '{collectionId}'").Select(m => m["ResourceID"].StringValue));
        }

        /// <summary>Generate's steps for "Manual Or Workstation", then the values Export writes after the device columns.</summary>
        [Fact]
        public void HardwareReportExportWritesEachValueUnderItsOwnHeader()
        {
            // Manual gives device 1 and the Workstation model gives device 4; they are joined by
            // Or, as Generate would join them.
            var criteria = new[] { Criteria["Manual"], Criterion("Computer System", "Model", HardwareInventoryCondition.Equal, "Workstation Z2 G3") };
            var list = new ListExpression<DeviceInformation>();
            list.Add(ReportUtils.GenerateHardwareInventoryReport(criteria[0].Query, Lab));
            list.Add(LogicalOperator.Or);
            list.Add(ReportUtils.GenerateHardwareInventoryReport(criteria[1].Query, Lab));
            // The visibility map starts empty and gains a column for every property of each
            // criterion's class.
            var result = new HardwareInventoryReportResult { DeviceInfoList = list.Evaluate2(), AdditionalColumnVisibilityMap = new Dictionary<string, bool>() };
            foreach (HardwareInventoryConditionStatement criterion in criteria)
            {
                ReportUtils.GetHardwareInventoryProperties(criterion.ClassName).ForEach(p => result.AdditionalColumnVisibilityMap[criterion.ClassName + "." + p.Name] = true);
                foreach (DeviceInformation device in result.DeviceInfoList)
                {
                    // Values are added under keys such as HPEC.Host_Name; a device with no row in
                    // a class gets no value under that class's keys.
                    foreach (KeyValuePair<string, HardwareInventoryProperty> value in ReportUtils.GetAllHardwareInventoryPropertyValuesForClass(criterion, device.DeviceId).SelectMany(row => row))
                    {
                        device.AdditionalProperties.Add(value.Key, new HardwareInventoryPropertyValue { Name = value.Value.Name, Value = value.Value.Value });
                    }
                }
            }

            Assert.Equal(new[] { "1", "4" }, Ids(result.DeviceInfoList));
            // Zip pairs headers with AdditionalValues by position, so each row maps a header to
            // the value written under it.
            Dictionary<string, string>[] rows = result.DeviceInfoList.Select(d => result.AdditionalColumnVisibilityMap.Keys.Zip(result.AdditionalValues(d), (header, value) => new { header, value }).ToDictionary(c => c.header, c => c.value)).ToArray();
            Assert.All(rows, row => Assert.Equal(result.AdditionalColumnVisibilityMap.Count, row.Count));
            // Values are written in quotes, and device 4, which has no HPEC row, gets "Not Found"
            // under HPEC.Host_Name.
            Assert.Equal(("\"PC-1\"", "\"Manual\"", "\"Not Found\""), (rows[0]["HPEC.Host_Name"], rows[0]["HPEC.Sanitization_Invocation_Method"], rows[1]["HPEC.Host_Name"]));
        }

        /// <summary>
        /// Notebook is devices 1 and 2, Manual is device 1, and Scheduled holds 3 but not 1.
        /// Without brackets And binds first: {1,2} Or (Scheduled And {1}) gives 1,2. With brackets,
        /// ({1,2,3}) And {1} gives 1.
        /// </summary>
        [Theory]
        [InlineData("Notebook And Manual", "1")]
        [InlineData("Notebook Or Scheduled", "1,2,3")]
        [InlineData("Notebook Or Scheduled And Manual", "1,2")]
        [InlineData("( Notebook Or Scheduled ) And Manual", "1")]
        public void HardwareCriteriaJoinByAndOrAndBrackets(string expression, string devices)
        {
            Assert.Equal(devices.Split(','), Devices(expression));
        }

        [Theory]
        [InlineData(HardwareInventoryCondition.Equal, "notebook 14 g1", "1,2")]
        [InlineData(HardwareInventoryCondition.NotEqual, "Notebook 14 G1", "3,4")]
        [InlineData(HardwareInventoryCondition.Contain, "Mini", "3")]
        [InlineData(HardwareInventoryCondition.NotContain, "Notebook", "3,4")]
        public void HardwareConditionsCompareTheFieldWithTheText(HardwareInventoryCondition condition, string text, string devices)
        {
            string query = Criterion("Computer System", "Model", condition, text).Query;
            Assert.Equal(devices.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries), Ids(ReportUtils.GenerateHardwareInventoryReport(query, Lab)));
        }

        private static BulletinConditionStatement Bulletins(LogicalOperator logicalOperator, string model, string title, ConditionSelectionGroup group = ConditionSelectionGroup.None)
        {
            // Single needs exactly one product of this model among the collection's devices.
            ComputerProduct platform = ReportUtils.GetComputerProductsFromDeviceCollection(Lab).Single(p => p.ModelName == model);
            return new BulletinConditionStatement(group, logicalOperator, Lab, platform, BulletinCondition.Contain, title, false);
        }

        private static IEnumerable<string> Titles(BulletinReport report)
        {
            return ((BulletinReportResult)report.Generate()).Data.Select(b => b.Title);
        }

        [Fact]
        public void BulletinReportListsTheAdvisoriesOfItsPlatformsExportsAndIsSavedAndLoaded()
        {
            // Each criterion picks one platform's advisories whose title contains the text,
            // ignoring case, since bios finds the BIOS advisory.
            var report = new BulletinReport(new List<BulletinConditionStatement>
            {
                Bulletins(LogicalOperator.And, "Notebook 14 G1", "bios"),
                Bulletins(LogicalOperator.Or, "Desktop Mini 400 G2", "Firmware"),
            });
            Assert.True(report.IsValid);
            Assert.Equal(new[] { "BIOS Security Update for Input Validation", "Network Firmware Denial of Service" }, Titles(report));

            // The CSV goes to a temporary file; both it and the saved report are deleted in
            // finally.
            string csv = Path.GetTempFileName();
            string name = "Bulletins " + Guid.NewGuid().ToString("N");
            try
            {
                Assert.True(report.Export(csv));
                // A header line, then one line per advisory; the date and the title are written in
                // quotes.
                Assert.Equal(new[]
                {
                    "Type, Number of Products, Last Update, Title, Softpaqs",
                    "BIOS,2,\"Tuesday, 03 February 2026\",\"BIOS Security Update for Input Validation\",sp10012",
                    "Firmware,2,\"Sunday, 01 March 2026\",\"Network Firmware Denial of Service\",sp10031",
                }, File.ReadAllLines(csv));

                // Save and Load by name keep the query string, so the loaded report gives the same
                // titles; loading an unknown name returns false.
                Assert.True(report.Save(name));
                var loaded = new BulletinReport();
                Assert.True(loaded.Load(name));
                Assert.Equal((name, report.QueryString), (loaded.Name, loaded.QueryString));
                Assert.Equal(Titles(report), Titles(loaded));
                Assert.False(new BulletinReport().Load("No such report"));
            }
            finally
            {
                File.Delete(csv);
                // A saved report is a file named after the report, with the .hwreport extension,
                // in the report folder.
                File.Delete($"{ReportIOUtils.GetReportFolderPath()}\\{name}.hwreport");
            }
        }

        [Fact]
        public void BulletinCriteriaJoinByAndOrAndBrackets()
        {
            // With brackets, the first two platforms are joined by Or before being joined by And
            // with the third, which leaves two advisories.
            var grouped = new BulletinReport(new List<BulletinConditionStatement>
            {
                Bulletins(LogicalOperator.And, "Notebook 14 G1", "", ConditionSelectionGroup.Start),
                Bulletins(LogicalOperator.Or, "Workstation Z2 G3", "", ConditionSelectionGroup.End),
                Bulletins(LogicalOperator.And, "Desktop Mini 400 G2", ""),
            });
            Assert.Equal(new[] { "BIOS Security Update for Input Validation", "Network Firmware Denial of Service" }, Titles(grouped));

            // Dropping the brackets lets And bind first, so Workstation And Desktop Mini is joined
            // to the Notebook advisories by Or, giving three.
            grouped.CriteriaList.ForEach(c => c.SelectionGroup = ConditionSelectionGroup.None);
            Assert.Equal(new[] { "BIOS Security Update for Input Validation", "Audio Driver Privilege Escalation", "Network Firmware Denial of Service" }, Titles(grouped));
        }

        [Fact]
        public void ComplianceDataOfTheCollection()
        {
            // The Simple report lists all four devices of Lab in ID order.
            List<DeviceInformation> all = ReportUtils.GetCompliantDevicesList(Lab, ReportType.Simple);
            Assert.Equal(new[] { "1", "2", "3", "4" }, all.Select(d => d.DeviceId));
            // Percentages by model: two of four devices give 50, and one of four gives 25.
            Assert.Equal(new Dictionary<string, int> { { "Notebook 14 G1", 50 }, { "Desktop Mini 400 G2", 25 }, { "Workstation Z2 G3", 25 } }, ReportUtils.ComputePlatformDistribution(all));
            // Device 3's status is Unknown, which is kept apart from NotSet.
            Assert.Equal(new[] { BiosPasswordResultStatus.Set, BiosPasswordResultStatus.NotSet, BiosPasswordResultStatus.Unknown }, new[] { "1", "2", "3" }.Select(ReportUtils.IsBiosPasswordSet).ToArray());
            Assert.Equal("V2.10", ReportUtils.GetBiosVersion("2"));

            // Work Wise and Sure Sense policies assigned to the collection and the clients' compliance records, oldest first.
            MIKCore core = MIKCore.GetInstance(Connection);
            // The baseline carries one WORK_WISE_POLICY item and one SURE_SHIELD_POLICY item;
            // their model names key the history records below.
            Assert.Equal(MIKResult.SUCCESS, core.CreateEmptyBaseline("Report lab", out BaselineConfigurationItem baseline));
            var settings = new Dictionary<string, object> { { "withPassword", "" }, { "withPasswordPlainText", "" }, { "Keyboard Backlight", "Enable" } };
            Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.WORK_WISE_POLICY, baseline, settings));
            var sureSense = new Dictionary<string, object> { { "withPassword", "" }, { "withPasswordPlainText", "" }, { "protection", "enable" }, { "cloud", "enable" }, { "cloud_invoker", "" }, { "brain_protection", "enable" } };
            Assert.Equal(MIKResult.SUCCESS, core.CreatePolicy(FeatureType.SURE_SHIELD_POLICY, baseline, sureSense));
            string modelName = core.GetSpecificConfigurationItemFromBaseline(FeatureType.WORK_WISE_POLICY, baseline).configurationItem.ModelName;
            string sureSenseModelName = core.GetSpecificConfigurationItemFromBaseline(FeatureType.SURE_SHIELD_POLICY, baseline).configurationItem.ModelName;
            // The baseline's CI_ID is found by display name among latest revisions only.
            int baselineId = Connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_ConfigurationItem WHERE LocalizedDisplayName = 'Report lab' AND IsLatest = 1").Single()["CI_ID"].IntegerValue;
            string labId = Connection.QueryProcessor.ExecuteQuery($"SELECT * FROM SMS_Collection WHERE Name = '{Lab}'").Single()["CollectionID"].StringValue;
            // Put saves the assignment; the assigned IDs are set afterwards and saved again.
            IResultObject assignment = Put(Connection, "SMS_BaselineAssignment", ("TargetCollectionID", labId));
            assignment["AssignedCIs"].IntegerArrayValue = new[] { baselineId };
            assignment.Put();
            // The later record for each device decides: device 1 turns compliant, device 2 turns
            // non-compliant, and device 4 has a single compliant record.
            foreach ((int device, string date, bool compliant) in new[] { (1, "2026-01-05", false), (1, "2026-02-05", true), (2, "2026-01-05", true), (2, "2026-02-05", false), (4, "2026-01-10", true) })
            {
                Put(Connection, "SMS_CI_ComplianceHistory", ("ModelName", modelName), ("ResourceID", device), ("ComplianceStartDate", DateTime.Parse(date)), ("IsCompliant", compliant));
            }
            // Device 3 has only a SURE_SHIELD_POLICY record, so it counts only for the
            // SURE_SENSE_POLICY report.
            Put(Connection, "SMS_CI_ComplianceHistory", ("ModelName", sureSenseModelName), ("ResourceID", 3), ("ComplianceStartDate", DateTime.Parse("2026-01-20")), ("IsCompliant", true));

            // Compliant devices are those whose later record is compliant: devices 1 and 4.
            Assert.Equal(new[] { "1", "4" }, ReportUtils.GetCompliantDevicesList(Lab, ReportType.WORK_WISE_POLICY).Select(d => d.DeviceId));
            List<DeviceComplianceInformation> statuses = ReportUtils.GetComplianceInformationList(Lab, ReportType.WORK_WISE_POLICY);
            // One status per device, in ID order; device 3, which has no WORK_WISE_POLICY record,
            // counts as non-compliant.
            Assert.Equal(new[] { true, false, false, true }, statuses.Select(s => s.ComplianceStatus.Status));
            // Device 1's status carries its later record's start time and the item's model name.
            Assert.Equal((DateTime.Parse("2026-02-05"), modelName), (statuses[0].ComplianceStatus.ComplianceStartTime, statuses[0].ComplianceStatus.CI_ModelName));
            Assert.Equal(new[] { "3" }, ReportUtils.GetCompliantDevicesList(Lab, ReportType.SURE_SENSE_POLICY).Select(d => d.DeviceId));
            // Index 2 is device 3, whose status comes from the SURE_SHIELD_POLICY item.
            Assert.Equal(sureSenseModelName, ReportUtils.GetComplianceInformationList(Lab, ReportType.SURE_SENSE_POLICY)[2].ComplianceStatus.CI_ModelName);
            // An unknown collection gives null, not an empty list.
            Assert.Null(ReportUtils.GetCompliantDevicesList("No such collection", ReportType.Simple));
        }
    }
}
