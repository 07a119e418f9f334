namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Recovery agent location packet.
    /// </summary>
    public class CommandType20h : RecoveryLocationCommand
    {
        public byte[] customRecoveryEnvironmentLocation;
    }
}
