namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    /// <summary>A generated local access key pair that can be enrolled by QR code.</summary>
    public interface ILocalAccessKey
    {
    }
}
