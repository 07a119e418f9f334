namespace IXVEVO.Server.MIK.SDK
{
    /// <summary>A public RSA key read from a certificate or key file.</summary>
    public interface IRsaKey
    {
        /// <summary>The key's modulus, most significant byte first.</summary>
        byte[] modulus();
    }
}
