/*
 * Holds the version, role ID and machine UUID used for signing; data-contract attributes make the
 * private UUID field serialize too.
 */
using System;
using System.Runtime.Serialization;


namespace IXVEVO.Server.MIK.SDKCore
{
    [DataContract]
    class SignatureConfign
    {
        [DataMember]
        private string UUID;
        [DataMember]
        public byte Version { get; private set; }
        [DataMember]
        public byte RoleID { get; private set; }
        public byte[] MachineID
        {
            get
            {
                String UUID = this.UUID;
                byte[] bytes = new byte[16];
                int numberChars = 32;
                // A string of any other length is replaced by all F, so MachineID is then 16 bytes
                // of 0xFF.
                if (UUID.Length != 32) UUID = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
                for (int i = 0;i < numberChars; i += 2)
                {
                    // Each pair of hex digits gives one byte, e.g. "0A" gives 10; a non-hex
                    // character makes Convert.ToByte throw.
                    bytes[i / 2] = Convert.ToByte(UUID.Substring(i, 2), 16);
                }
                return bytes;
            }
        }

        public SignatureConfign(byte version, byte roleID, string UUIDVal)
        {
            Version = version;
            RoleID = roleID;
            UUID = UUIDVal; 
        }
    }
}
