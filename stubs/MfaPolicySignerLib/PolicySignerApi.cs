// Stand-in for MfaPolicySignerLib (the maker's policy signer, not served by any registry):
// signs a compiled MFA policy with the RSA private key of a certificate.
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MfaPolicySignerLib
{
    public interface IPolicySigner
    {
        byte[] SignPolicy(byte[] policy, X509Certificate2 cert);

        byte[] GetPublicKeyFromCertificate(X509Certificate2 cert);
    }

    /// <summary>
    /// The signed policy is the compiled policy followed by its RSA signature (SHA-256, PKCS#1 v1.5);
    /// the signature is as long as the key's modulus, so a reader holding the public key splits the two.
    /// </summary>
    public class PolicySignerApi : IPolicySigner
    {
        public byte[] SignPolicy(byte[] policy, X509Certificate2 cert)
        {
            if (policy == null || policy.Length == 0)
            {
                throw new ArgumentException("The compiled policy is empty.", nameof(policy));
            }
            using (RSA key = cert.GetRSAPrivateKey())
            {
                if (key == null)
                {
                    throw new CryptographicException("The certificate has no RSA private key.");
                }
                byte[] signature = key.SignData(policy, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                byte[] signed = new byte[policy.Length + signature.Length];
                Buffer.BlockCopy(policy, 0, signed, 0, policy.Length);
                Buffer.BlockCopy(signature, 0, signed, policy.Length, signature.Length);
                return signed;
            }
        }

        /// <summary>Returns the certificate's RSA public key as a DER RSAPublicKey (modulus and exponent).</summary>
        public byte[] GetPublicKeyFromCertificate(X509Certificate2 cert)
        {
            using (RSA key = cert.GetRSAPublicKey())
            {
                if (key == null)
                {
                    throw new CryptographicException("The certificate has no RSA public key.");
                }
                return cert.GetPublicKey();
            }
        }
    }
}
