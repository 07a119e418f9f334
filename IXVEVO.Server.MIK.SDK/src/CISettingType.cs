/*
 * Kinds of configuration item setting, numbered from 1: a WQL query or a script.
 */
namespace IXVEVO.Server.MIK.SDKCore
{
    public enum CISettingType
    {
        WQL_QUERY = 1,
        SCRIPT = 2,
    }
}
