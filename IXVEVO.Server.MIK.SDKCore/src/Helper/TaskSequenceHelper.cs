/*
 * Declares an empty public class with no members or state.
 */
using IXVEVO.Server.MIK.Logger;
using IXVEVO.Server.MIK.SDK;
using IXVEVO.Server.MIK.SDK.Helper;
using Microsoft.ConfigurationManagement.ManagementProvider;

namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    public class TaskSequenceHelper
    {

    }
}
