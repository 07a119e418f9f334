namespace IXVEVO.Server.MIK.SDKCore
{
    /// <summary>
    /// Common part of the recovery location packets 20h and 21h. The parts are written one by one
    /// with a BinaryWriter: counter, version, public key modulus, user name size and name, password
    /// size and password, then the optional location.
    /// </summary>
    public abstract class RecoveryLocationCommand
    {
        public byte[] osRecoveryCounter;
        public byte[] version;
        public byte[] modulusPublicKey;
        public byte userNameSize;
        public byte[] username;
        public byte passwordSize;
        public byte[] password;
    }
}
