/*
 * Creates an asymmetric key and exports it in two forms. The first is a QR code JPEG holding a
 * JSON deep-link object with the key settings and its private factors P and Q. The second is an
 * enrollment blob made of the modulus bytes followed by a small JSON document. Instances come only
 * from GenerateKey, which stores the config and an optional passphrase before generating the key.
 * With a passphrase, P and Q are AES-256-CBC encrypted under a PBKDF2-derived key and packed as
 * salt, IV and ciphertext; without one they are base64 encoded as is, which is allowed only when
 * KeyAlgo is "00".
 */
using AutoMapper;
using IXVEVO.Server.MIK.SDKCore.Helper.Crypto;
using IXVEVO.Server.MIK.SDKCore.Helper.QR;
using System;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;

namespace IXVEVO.Server.MIK.SDKCore.Helper
{
    public class LocalAccessKey : ILocalAccessKey
    {
        /// <summary>
        /// Created empty by the private constructor and filled by GenerateKey; the getters below
        /// assume generation has already run.
        /// </summary>
        private AsymmetricKey key;
        private LocalAccessKeyConfig _config;

        /// <summary>
        /// Runs once per type, before first use, and registers the domain-to-contract maps in
        /// AutoMapper's static, process-wide Mapper that SaveQRFile and KeyEnrollmentModulus call.
        /// </summary>
        static LocalAccessKey()
        {
            Mapper.Initialize(x =>
            {
                x.CreateMap<DeepLinkObject, DeepLinkObjectJsonContract>();
                x.CreateMap<DeepLinkObject, DeepLinkObjectUriContract>();
                x.CreateMap<KeyEnrollmentData, KeyEnrollmentDataJsonContract>();
                x.CreateMap<KeyEnrollmentData, KeyEnrollmentDataUriContract>();
            });
        }
        /// Pass passphrase if you want to encrypt p and q of RSA Private Key.
        /// 
        /// Else Leave it null
        private string _passphrase = null;

        private LocalAccessKey()
        {
            key = new AsymmetricKey();
        }

        /// <summary>
        /// Any failure in setup or generation is rethrown as a general Exception, with the original
        /// kept as the inner exception.
        /// </summary>
        public static LocalAccessKey GenerateKey(LocalAccessKeyConfig config, string passphrase = null)
        {
            try
            {
                var LocalAccessKey = new LocalAccessKey();
                LocalAccessKey._config = config;
                LocalAccessKey._passphrase = passphrase;
                LocalAccessKey.key.GenerateKey();
                return LocalAccessKey;
            }
            catch (Exception _ex)
            {
                throw new Exception("Key Generation Failed", _ex);
            }
        }

        public String GetModulus()
        {
            // BigInteger reads a byte array as little-endian two's complement, so the decimal
            // string depends on that byte order and is negative when the last byte's high bit is
            // set; GetP and GetQ work the same way.
            BigInteger biModulus = new BigInteger(key.Modulus);
            return biModulus.ToString();
        }

        public byte[] GetModulusByte()
        {
            return key.Modulus;
        }

        public String GetP()
        {
            BigInteger biP = new BigInteger(key.P);
            return biP.ToString();
        }

        public byte[] GetPByte()
        {
            return key.P;
        }

        public String GetQ()
        {
            BigInteger biQ = new BigInteger(key.Q);
            return biQ.ToString();
        }

        public byte[] GetQByte()
        {
            return key.Q;
        }

        /// <summary>
        /// Returns the JPEG path when the QR save succeeds and null when SaveAsJpeg returns false.
        /// </summary>
        public string SaveQRFile(String folderPath)
        {

            if (!Directory.Exists(folderPath))
            {
                // Thrown before the try, so this exception is not wrapped like the others.
                throw new DirectoryNotFoundException();
            }
            try
            {
                DeepLinkObject deepLinkObject = CreateDeepLinkObject(_config.KeyName, key, _config.Version, _config.Type, _config.KeyExp, _config.KeyBkupEn, _config.CanModKeyBkup, _config.CanExport, _config.KeyAlgo, _config.AADRevocation);

                var deepLinkObjectPostContract = Mapper.Map<DeepLinkObjectJsonContract>(deepLinkObject);

                var deepLinkObjectJson = JsonHelper.ToJson(deepLinkObjectPostContract);

                // The QR content is the JSON text of the contract, with P and Q under the "PvtKey"
                // name.
                var zxing = new ZXingQR(deepLinkObjectJson);

                // The file is named after KeyName, so a null KeyName produces ".jpeg".
                var jpegName = _config.KeyName + ".jpeg";

                var jpegPath = Path.Combine(folderPath, jpegName);

                if (zxing.SaveAsJpeg(jpegPath))
                {
                    return jpegPath;
                }
            }catch(Exception _ex)
            {
                throw new Exception("Could not Save QR FIle.", _ex);
            }
            return null;
        }


        /// <summary>
        /// Copies the config fields, base64-encodes the key ID, then fills PrivateKey from P and Q.
        /// </summary>
        private DeepLinkObject CreateDeepLinkObject(String keyName, AsymmetricKey key, String version, String type, String keyExp, String keyBkupEn, String canModKeyBkup, String canExport, String keyAlgo, String aADRevocation)
        {
            DeepLinkObject deepLinkObject = new DeepLinkObject()
            {
                Ver = version,
                Type = type,
                KeyExp = keyExp,
                KeyBkupEn = keyBkupEn,
                CanModKeyBkup = canModKeyBkup,
                CanExport = canExport,
                KeyAlgo = keyAlgo,
                KeyId = Convert.ToBase64String(key.KeyId),
                AADRevocation = aADRevocation
            };

            byte[] pAndQ = null;
            byte[] p = key.P, q = key.Q;
            // Q follows P directly with no length marker; two 128-byte primes give a 256-byte
            // buffer.
            pAndQ = new byte[p.Length + q.Length];
            System.Buffer.BlockCopy(p, 0, pAndQ, 0, p.Length);
            System.Buffer.BlockCopy(q, 0, pAndQ, p.Length, q.Length);

            if (String.IsNullOrEmpty(_passphrase))
            {
                // The config default KeyAlgo is "03", so calling without a passphrase on default
                // settings throws here.
                if (_config.KeyAlgo == "00")
                {
                    deepLinkObject.PrivateKey = Convert.ToBase64String(pAndQ);
                }
                else
                {
                    throw new ArgumentException("Key Algo should be \"00\" for unencrypted private key.");
                }
            }
            else
            {
                var encryptedPQ = this.ComputeEncryptedPnQ(_passphrase, pAndQ);
                deepLinkObject.PrivateKey = Convert.ToBase64String(encryptedPQ);
            }

            deepLinkObject.KeyName = keyName;
            return deepLinkObject;
        }

        /// <summary>
        /// Returns salt (8 bytes), then IV (16 bytes), then ciphertext. A 256-byte P and Q input is
        /// already block-aligned, so PKCS7 adds a full 16-byte block, making 272 cipher bytes and
        /// 296 bytes in all.
        /// </summary>
        private byte[] ComputeEncryptedPnQ(string passphrase, byte[] pAndQ)
        {

            byte[] result = null;

            AesManaged aes = new AesManaged();
            aes.Padding = PaddingMode.PKCS7;
            aes.Mode = CipherMode.CBC;
            // The key size is set before Key is assigned; the 32 bytes derived below match 256
            // bits.
            aes.KeySize = 256;

            // Generate and Assign IV to AES
            byte[] iv = GenerateIV();
            aes.IV = iv;

            // Generate Random Salt 
            byte[] salt = this.GenerateSalt();
            //Genrate Key from pbkdf2 and assign to aes
            aes.Key = GetPbkdf2Bytes(passphrase, salt, 32, 32);

            byte[] plainText = pAndQ;


            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainText, 0, plainText.Length);
                    // Writes the final padded block, which must happen before the buffer is read.
                    cryptoStream.FlushFinalBlock();
                    cryptoStream.Close();
                }
                // MemoryStream.ToArray still works after the CryptoStream has closed the stream.
                byte[] cipherBytes = memoryStream.ToArray();

                result = new byte[salt.Length + iv.Length + cipherBytes.Length];

                System.Buffer.BlockCopy(salt, 0, result, 0, salt.Length);
                System.Buffer.BlockCopy(iv, 0, result, salt.Length, iv.Length);
                System.Buffer.BlockCopy(cipherBytes, 0, result, salt.Length + iv.Length, cipherBytes.Length);

            }

            return result;
        }

        /// <summary>
        /// Eight bytes is the minimum salt length that Rfc2898DeriveBytes accepts.
        /// </summary>
        private byte[] GenerateSalt()
        {
            byte[] saltBytes = new byte[8];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(saltBytes);
            }
            return saltBytes;
        }

        /// <summary>
        /// Layout of the 16 bytes: 0–5 stay zero, 6–9 hold the seconds since 1970 in BitConverter's
        /// platform byte order, and 10–15 are random.
        /// </summary>
        private byte[] GenerateIV()
        {
            byte[] ivBytes = new byte[6];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(ivBytes);
            }
            int unixTimestamp = (int)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            byte[] timeStampBytes = System.BitConverter.GetBytes(unixTimestamp);

            byte[] result = new byte[16];
            System.Buffer.BlockCopy(timeStampBytes, 0, result, 6, 4);
            System.Buffer.BlockCopy(ivBytes, 0, result, 10, 6);
            return result;
        }

        private byte[] GetPbkdf2Bytes(string passphrase, byte[] salt, int iterations, int outputBytes)
        {
            // With a string passphrase and salt, Rfc2898DeriveBytes uses HMAC-SHA1; the caller
            // passes 32 as the iteration count and 32 as the output length.
            Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(passphrase, salt) { IterationCount = iterations };
            return pbkdf2.GetBytes(outputBytes);
        }

        /// <summary>
        /// Output is the modulus bytes followed by the UTF-16 JSON, with no separator or length, so
        /// the split point is the modulus length.
        /// </summary>
        public byte[] KeyEnrollmentModulus(string aDGroupName, string keyFileName)
        {
            try
            {
                byte[] modulus = GetModulusByte();
                KeyEnrollmentData keyEnrollmentObject = new KeyEnrollmentData() { ADGroupName = aDGroupName, KeyFileName = keyFileName };

                var keyEnrollmentJson = Mapper.Map<KeyEnrollmentDataJsonContract>(keyEnrollmentObject);

                string jsonString = JsonHelper.ToJson(keyEnrollmentJson);

                // Encoding.Unicode is UTF-16LE, two bytes per code unit, so the 300-byte cap
                // allows a JSON string of at most 150 characters.
                byte[] jsonBytes = Encoding.Unicode.GetBytes(jsonString);
                if (jsonBytes.Length > 300)
                {
                    throw new ArgumentException("String too long");
                }

                byte[] totals = new byte[modulus.Length + jsonBytes.Length];
                System.Buffer.BlockCopy(modulus, 0, totals, 0, modulus.Length);
                System.Buffer.BlockCopy(jsonBytes, 0, totals, modulus.Length, jsonBytes.Length);
                return totals;
            }catch(Exception _ex)
            {
                // The "String too long" ArgumentException is wrapped here too, so callers see the
                // general Exception.
                throw new Exception("Error generating KeyEnrollmentModulus.", _ex);
            }
        }
    }

    /// <summary>
    /// Holds the settings copied into the deep-link object; every field except KeyName has a
    /// default.
    /// </summary>
    public class LocalAccessKeyConfig
    {
        public LocalAccessKeyConfig()
        {

        }

        public String KeyName { get; set; }
        public String Version { get; set; } = "000";
        public String Type { get; set; } = "001";
        public String KeyExp { get; set; } = "0000000000";
        public String KeyBkupEn { get; set; } = "0";
        public String CanModKeyBkup { get; set; } = "0";
        public String CanExport { get; set; } = "0";
        /// <summary>
        /// This default means that keys exported without a passphrase must override it to "00".
        /// </summary>
        public String KeyAlgo { get; set; } = "03";
        public String AADRevocation { get; set; } = "";

    }
}
