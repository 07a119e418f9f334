namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Recovery image location packet.
    /// </summary>
    public class CommandType21h : RecoveryLocationCommand
    {
        public byte[] customRecoveryLocation;
    }
}
