/*
 * Checks that CreateEmptyBaseline hands back the new baseline through its out parameter and stores
 * exactly one latest configuration item with that display name. A second baseline with the same
 * name is refused with SAME_BASELINE_ALREADY_EXISTS.
 */
using System.Linq;
using IXVEVO.Server.MIK.SDKCore;
using Microsoft.ConfigurationManagement.DesiredConfigurationManagement;
using Microsoft.ConfigurationManagement.ManagementProvider;
using Xunit;

namespace Security.Tests.Sdk
{
    public class BaselineTests
    {
        [Fact]
        public void CreateEmptyBaselineStoresItOnceOnTheServer()
        {
            var connection = SdkServer.Connect();
            MIKCore core = SdkServer.Core(connection);

            Assert.Equal(MIKResult.SUCCESS, core.CreateEmptyBaseline("Security baseline", out BaselineConfigurationItem baseline));
            Assert.Equal("Security baseline", baseline.Name);
            var stored = connection.QueryProcessor.ExecuteQuery("SELECT * FROM SMS_ConfigurationItem WHERE LocalizedDisplayName = 'Security baseline' AND IsLatest = 1").Cast<IResultObject>().ToList();
            Assert.Single(stored);

            // The out value of the refused call is discarded.
            Assert.Equal(MIKResult.SAME_BASELINE_ALREADY_EXISTS, core.CreateEmptyBaseline("Security baseline", out _));
        }
    }
}
