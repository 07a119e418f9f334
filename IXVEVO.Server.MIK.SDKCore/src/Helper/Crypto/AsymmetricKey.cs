using System;
using System.Security.Cryptography;


namespace IXVEVO.Server.MIK.SDKCore.Helper.Crypto
{
    /// <summary>
    /// Holds one RSA key pair; the properties read nothing useful until GenerateKey has run.
    /// </summary>
    internal class AsymmetricKey
    {
        private RSACryptoServiceProvider rsaManaged = null;
        private RSAParameters rsaParameters;
        const int RSA_KEY_SIZE = 2048;

        /// <summary>
        /// Identifier to store pair-key combination
        /// </summary>
        public byte[] KeyId { get; private set; }

       /// <summary>
       /// Constructor
       /// </summary>
        public AsymmetricKey()
        {
        }

        /// <summary>
        /// Generate an RSA public-private key pair
        /// </summary>
        /// <returns></returns>
        public byte[] GenerateKey()
        {
            try
            {
                // Each call replaces the previous pair and its KeyId, so earlier exported blobs no
                // longer match this instance.
                rsaManaged = new RSACryptoServiceProvider(RSA_KEY_SIZE);
                rsaParameters = rsaManaged.ExportParameters(true);
                // KeyId is the SHA-256 of the modulus, always 32 bytes, so the same public key
                // always yields the same id.
                KeyId = ComputeIntegrityHash(rsaParameters.Modulus);
                // This blob includes the private key; PublicKey exports the same key without it.
                return rsaManaged.ExportCspBlob(true);
            }
            catch (Exception ex)
            {
                throw new Exception("Could not instantiate RSA Managed",ex);
            }
        }

        /// <summary>
        /// Read the public key binary data
        /// </summary>
        public byte[] PublicKey
        {
            get
            {
                // Throws if GenerateKey has not run yet, because rsaManaged is still null.
                return rsaManaged.ExportCspBlob(false);
            }
        }

        /// <summary>
        /// Read the private key modulus data
        /// </summary>
        public byte[] Modulus
        {
            get
            {
                // Before GenerateKey these parameters are default, so this and P and Q return
                // null.
                return rsaParameters.Modulus;
            }
        }

        /// <summary>
        /// Read the private key p
        /// </summary>
        public byte[] P
        {
            get
            {
                return rsaParameters.P;
            }
        }

        /// <summary>
        /// Read the private key q
        /// </summary>
        public byte[] Q
        {
            get
            {
                return rsaParameters.Q;
            }
        }

        /// <summary>
        /// Compute the hash (integrity) to be used as the ID of the key
        /// </summary>
        private byte[] ComputeIntegrityHash(byte[] data)
        {
            byte[] hash = null;
            using (SHA256 sha256 = SHA256.Create())
            {
                hash = sha256.ComputeHash(data);
            }
            return hash;
        }
    }
}
