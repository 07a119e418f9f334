/*
 * Extracts a 2048-bit RSA modulus from a PEM public key block. The Base64 text between the markers
 * is decoded and checked against a fixed layout: a 33-byte prefix, a 256-byte modulus, two fixed
 * bytes and a 3-byte exponent, 294 bytes in all. Any mismatch throws inside ParsePublicKey, which
 * modulus catches, returning null.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace IXVEVO.Server.MIK.SDK.Helper.Rsa
{
    /// <summary>
    /// Read RSA key from X509 Pem.
    /// </summary>

    class PublicKeyFromX509Pem : IRsaKey
    {
        /// <summary>
        /// These markers are also what RsaKeyHelper searches for when it chooses this parser.
        /// </summary>
        public static readonly string keyHeader = "-----BEGIN PUBLIC KEY-----";
        public static readonly string keyFooter = "-----END PUBLIC KEY-----";

        /// <summary>
        /// Compared byte for byte with the first 33 bytes of the decoded key.
        /// </summary>
        static readonly byte[] publicKeyElement1 = new byte[] {
        0b0011_0000 /* 48 */, 0b1000_0010 /* 130 */, 0b0000_0001 /* 1 */, 0b0010_0010 /* 34 */, 0b0011_0000 /* 48 */, 0b0000_1101 /* 13 */, 0b0000_0110 /* 6 */, 0b0000_1001 /* 9 */, 0b0010_1010 /* 42 */, 0b1000_0110 /* 134 */, 0b0100_1000 /* 72 */, 0b1000_0110 /* 134 */, 0b1111_0111 /* 247 */, 0b0000_1101 /* 13 */, 0b0000_0001 /* 1 */, 0b0000_0001 /* 1 */, 0b0000_0001 /* 1 */, 0b0000_0101 /* 5 */, 0b0000_0000 /* 0 */, 0b0000_0011 /* 3 */, 0b1000_0010 /* 130 */, 0b0000_0001 /* 1 */, 0b0000_1111 /* 15 */, 0b0000_0000 /* 0 */, 0b0011_0000 /* 48 */, 0b1000_0010 /* 130 */, 0b0000_0001 /* 1 */, 0b0000_1010 /* 10 */, 0b0000_0010 /* 2 */, 0b1000_0010 /* 130 */, 0b0000_0001 /* 1 */, 0b0000_0001 /* 1 */, 0b0000_0000 /* 0 */
    };
        // 0x82 0x01 (modulus)
        static readonly byte[] publicKeyElement2 = new byte[] {
        0b0000_0010 /* 2 */, 0b0000_0011 /* 3 */
    };
        // 0x02 0x03 (exponent)

        string content = null;

        public PublicKeyFromX509Pem(string content)
        {
            this.content = content;
        }

        public byte[] modulus()
        {
            byte[] modulus = null;
            int start = content.IndexOf(keyHeader);
            int end = content.IndexOf(keyFooter);

            if ((start != -1) && (end != -1) && (start < end))
            {
                string publicKey = content.Substring(start + keyHeader.Length, end - start - keyHeader.Length).Trim();
                
                try
                {
                    RSACryptoServiceProvider rsaPubKey = ParsePublicKey(publicKey);

                    if (rsaPubKey != null)
                    {
                        modulus = rsaPubKey.ExportParameters(false).Modulus;
                    }
                }
                catch (Exception)
                {

                }
            }
            return modulus;
        }

        /// <summary>
        /// Throws ArgumentException on a wrong length or a mismatched fixed segment, and Base64
        /// errors also propagate. The modulus method turns all of them into null.
        /// </summary>
        RSACryptoServiceProvider ParsePublicKey(String publicKey)
        {
            byte[] modulus = new byte[256];
            byte[] exponent = new byte[3];
            int elementPos = 0;

            byte[] publicKeyBuffer = Convert.FromBase64String(publicKey);

            // 33 + 256 + 2 + 3 = 294, so only keys of exactly this layout pass, and other sizes
            // are rejected before any copying.
            if (publicKeyBuffer.Length != 294)
            {
                throw new ArgumentException("Public key length is not 294 bytes");
            }

            byte[] tmp = new Byte[publicKeyElement1.Length];
            // Read in and check header element.
            Buffer.BlockCopy(publicKeyBuffer, elementPos, tmp, 0, tmp.Length);
            elementPos += tmp.Length;

            if (!publicKeyElement1.SequenceEqual(tmp))
            {
                throw new ArgumentException("Unexpected public key format");
            }

            // Read in modulus.
            Buffer.BlockCopy(publicKeyBuffer, elementPos, modulus, 0, modulus.Length);
            // After the modulus copy, elementPos moves from 33 to 289, which is the offset of the
            // two fixed bytes.
            elementPos += modulus.Length;
            
            // Read and check tmp.
            byte[] el = new Byte[publicKeyElement2.Length];
            Buffer.BlockCopy(publicKeyBuffer, elementPos, el, 0, publicKeyElement2.Length);
            elementPos += publicKeyElement2.Length;

            // The exponent is then taken as the last three bytes, at offsets 291 to 293.
            if (!publicKeyElement2.SequenceEqual(el))
            {
                throw new ArgumentException("Unexpected public key format.");
            }

            // Read in exponant.
            Buffer.BlockCopy(publicKeyBuffer, elementPos, exponent, 0, exponent.Length);

            // A 256-byte modulus is 2048 bits. Importing the parsed modulus and exponent sets the
            // public key that the caller exports.
            RSACryptoServiceProvider rsaPublic = new RSACryptoServiceProvider(2048);
            RSAParameters rsaPublicKey = new RSAParameters { Modulus = modulus, Exponent = exponent };
            rsaPublic.ImportParameters(rsaPublicKey);

            return rsaPublic;
        }
    }
}
