/*
 * Defines the key-export model and two DataContract shapes that AutoMapper maps it into, plus a
 * JSON serialization helper. The JSON contract uses capitalized member names and writes PrivateKey
 * as "PvtKey". It also carries AADRevocation and an EnrollmentKeyData field. The URI contract uses
 * lowercase names and has neither. JsonHelper.ToJson turns any contract instance into a JSON
 * string with DataContractJsonSerializer.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace IXVEVO.Server.MIK.SDKCore.Helper.QR
{
    /// <summary>
    /// Plain model filled by CreateDeepLinkObject; it carries no serialization attributes and is
    /// mapped to a contract before output.
    /// </summary>
    public class DeepLinkObject
    {
        public String Ver { get; set; }
        public String Type { get; set; }
        public String KeyId { get; set; }
        public String KeyAlgo { get; set; }
        public String PrivateKey { get; set; }
        public String KeyExp { get; set; }
        public String KeyName { get; set; }
        public String KeyBkupEn { get; set; }
        public String CanModKeyBkup { get; set; }
        public String CanExport { get; set; }
        public String AADRevocation { get; set; }
    }

    [DataContract]
    public class DeepLinkObjectJsonContract
    {
        [DataMember(Name = "Ver")]
        public String Ver { get; set; }

        [DataMember(Name = "Type")]
        public String Type { get; set; }

        [DataMember(Name = "KeyId")]
        public String KeyId { get; set; }

        [DataMember(Name = "KeyAlgo")]
        public String KeyAlgo { get; set; }

        /// <summary>
        /// The private key material appears in the JSON under this shorter name.
        /// </summary>
        [DataMember(Name = "PvtKey")]
        public String PrivateKey { get; set; }

        [DataMember(Name = "KeyExp")]
        public String KeyExp { get; set; }

        [DataMember(Name = "KeyName")]
        public String KeyName { get; set; }

        [DataMember(Name = "KeyBkupEn")]
        public String KeyBkupEn { get; set; }

        [DataMember(Name = "CanModKeyBkup")]
        public String CanModKeyBkup { get; set; }

        [DataMember(Name = "CanExport")]
        public String CanExport { get; set; }

        [DataMember(Name = "AADRevocation")]
        public String AADRevocation { get; set; }

        /// <summary>
        /// A public field with no matching member on DeepLinkObject; with the default
        /// EmitDefaultValue it is written as null in the JSON.
        /// </summary>
        [DataMember(Name = "EnrollmentKeyData")]
        public String EnrollmentKeyData;

    }

    [DataContract]
    public class DeepLinkObjectUriContract
    {
        [DataMember(Name = "ver")]
        public String Ver { get; set; }

        [DataMember(Name = "type")]
        public String Type { get; set; }

        [DataMember(Name = "keyid")]
        public String KeyId { get; set; }

        [DataMember(Name = "keyalgo")]
        public String KeyAlgo { get; set; }

        [DataMember(Name = "pvtkey")]
        public String PrivateKey { get; set; }

        [DataMember(Name = "keyexp")]
        public String KeyExp { get; set; }

        [DataMember(Name = "keyname")]
        public String KeyName { get; set; }

        [DataMember(Name = "keybkupen")]
        public String KeyBkupEn { get; set; }

        [DataMember(Name = "canmodkeybkup")]
        public String CanModKeyBkup { get; set; }

        [DataMember(Name = "canexport")]
        public String CanExport { get; set; }
    }

    public static class JsonHelper
    {
        /// <summary>
        /// The serializer is built for the static type T, so the argument's compile-time type must
        /// be a DataContract type.
        /// </summary>
        public static string ToJson<T>(this T myObj)
        {
            string retVal = null;
            DataContractJsonSerializer myDerSerializer = new DataContractJsonSerializer(typeof(T));

            using (var memoryStream = new MemoryStream())
            {
                myDerSerializer.WriteObject(memoryStream, myObj);
                // Writing leaves the position at the end, so the stream is rewound before it is
                // read back as text.
                memoryStream.Position = 0;
                using (StreamReader sr = new StreamReader(memoryStream))
                {
                    retVal = sr.ReadToEnd();
                }
            }

            return retVal;
        }
    }
}
